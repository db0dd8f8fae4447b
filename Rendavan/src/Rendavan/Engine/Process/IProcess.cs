namespace Rendavan.Engine.Process
{
    /// <summary>
    /// One step of a task: the task hands it the session, then calls PreProcess, Start and
    /// PostProcess in turn, and reads progress while it runs.
    /// </summary>
    public interface IProcess
    {
        Rendavan.Sdk.Event.IEvent progress
        {
            get;
        }

        string processName
        {
            get;
        }

        string GroupProcessName
        {
            get;
        }

        bool Pause(bool bPause);

        Session session
        {
            get;
            set;
        }

        void PreProcess();

        void Start();

        void PostProcess();

        void Cancel();
    }
}
