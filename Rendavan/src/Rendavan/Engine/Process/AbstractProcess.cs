/*
 * Base class for IProcess implementations that stores a Session and a logger assigned by the
 * creator. It leaves progress reporting, the process names and the PreProcess, Start, PostProcess
 * and Cancel steps to subclasses.
 */
namespace Rendavan.Engine.Process
{
    public abstract class AbstractProcess : IProcess
    {
        private Session processSession = null;
        /// <summary>
        /// Null until set through Logger; the constructor does not assign it.
        /// </summary>
        private Rendavan.Util.Log.RendavanLogger rendavanLogger = null;

        public AbstractProcess()
        {
        }

        public Rendavan.Util.Log.RendavanLogger Logger
        {
            get { return rendavanLogger; }
            set { rendavanLogger = value; }
        }

        public abstract Rendavan.Sdk.Event.IEvent progress
        {
            get;
        }

        public abstract string processName
        {
            get;
        }

        public abstract string GroupProcessName
        {
            get;
        }

        /// <summary>
        /// Returns false whatever bPause is, unless a subclass overrides it.
        /// </summary>
        public virtual bool Pause(bool bPause)
        {
            return false;
        }

        public Session session
        {
            get { return processSession; }
            set { processSession = value; }
        }

        public abstract void PreProcess();

        public abstract void PostProcess();

        public abstract void Start();

        public abstract void Cancel();
    }
}
