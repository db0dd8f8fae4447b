/*
 * Builds a pick list from the session's requested updates by passing them through a CoreqProcessor
 * on a worker thread, then stores that list as the session's response. Callers run PreProcess,
 * which copies the request into candidates, then Start, which runs _Start on a thread and blocks
 * until it ends, then PostProcess, which publishes pickList. Cancel sets the finished flag, and
 * each stage checks it through IsFinished, which throws UserCancelException. Progress comes from
 * the CoreqProcessor once _Start has created it and reads 0 before that.
 */
using System;

using Rendavan.Coreq;
using Rendavan.Beans;
using Rendavan.CommandLine;

using System.Threading;
using System.Collections;
namespace Rendavan.Engine.Process
{
    /// <summary>
    /// Summary description for PackageRecognizerProcess.
    /// </summary>
    public class PackageRecognizerProcess : AbstractProcess
    {
        private const string PROCESS_NAME = "PackageRecognizerProcess";
        private const string GROUP_PROCESS_NAME = "RecognizerGroup";

        private static Util.Log.RendavanLogger logger = Util.Log.RendavanLogger.Instance;
        /// <summary>
        /// Set only by PreProcess when the session has a request; while it is null, _Start does
        /// nothing and no response is produced.
        /// </summary>
        private ArrayList candidates = null;
        private Update[] pickList = null;
        /// <summary>
        /// Created on the worker thread; its existence is what lets progress report real values and
        /// lets Cancel abort the thread.
        /// </summary>
        private CoreqProcessor coreqs = null;

        private bool finished = false;

        private Thread thread = null;
        public PackageRecognizerProcess()
        {
        }
        #region IProcess Members

        public override Sdk.Event.IEvent progress
        {
            get
            {
                // Before _Start creates coreqs there is no source of progress, so a fresh event at
                // 0 is used instead.
                Sdk.Event.CommonProcessEvent e = null;
                if(coreqs != null)
                    e = coreqs.Progress;
                else
                {
                    e = new Sdk.Event.CommonProcessEvent();
                    e.Progress = 0;
                }

                // Both branches get this process's names, including the event taken from coreqs.
                e.ProcessName = processName;
                e.GroupProcessName = this.GroupProcessName;

                return e;
            }
        }
        public override void PreProcess()
        {
            // With a null request, candidates stays null and the later stages leave the session's
            // response as it was.
            if (session.UpdateRequest != null)
            {
                // Each stage checks for cancellation, so a cancel raises UserCancelException on
                // the caller's thread at the next check.
                IsFinished();
                candidates = new ArrayList(session.UpdateRequest);
                IsFinished();
            }
        }
        public override void PostProcess()
        {
            IsFinished();
            // If the worker was aborted or had no candidates, pickList stays null and the response
            // is left unchanged.
            if (pickList != null)
                session.UpdateResponse = new ArrayList(pickList);
            IsFinished();
        }
        public override void Start()
        {
            IsFinished();
            thread = new Thread(new ThreadStart(_Start));
            IsFinished();
            thread.Start();
            IsFinished();
            // Start blocks, polling every 300 ms, until the worker finishes or is aborted.
            while (thread.IsAlive)
                Thread.Sleep(300);
            IsFinished();
        }

        /// <summary>
        /// Runs on the thread created by Start, not on the caller's thread.
        /// </summary>
        public void _Start()
        {
            if (candidates != null)
            {
                coreqs = new CoreqProcessor();
                // coreqs is set before ProcessUpdates runs, so progress can read its live progress
                // meanwhile.
                pickList = coreqs.ProcessUpdates(candidates.ToArray(typeof(Update)) as Update[]);
            }
        }

        /// <summary>
        /// The thread is only aborted after coreqs exists; before that, only the flag is set and
        /// the next IsFinished check raises the exception.
        /// </summary>
        public override void Cancel()
        {     
            this.finished = true;
            if (coreqs != null && thread != null)
                thread.Abort();
            else
                logger.Logger.Log(Telrevex.Util.Log.Level.Info, "The process cannot be cancelled since it is not running");
          
        }

        private void IsFinished()
        {
            if (finished)
                throw new UserCancelException("The PackageRecognizer Process has been cancelled");
        }

        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }
        }
        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }

        /// <summary>
        /// Test entry point that loads each .xml file in every subfolder of a fixed session
        /// directory as an Update and runs the three stages in order.
        /// </summary>
        public static void Main()
        {
            PackageRecognizerProcess p = new PackageRecognizerProcess();

            Session ses = new Session();
            p.session = ses;

            string[] dirs = System.IO.Directory.GetDirectories(@"C:\Archivos de programa\ThinkVantage\SystemUpdate\session");
            ArrayList updateList = new ArrayList();
            for (int i = 0; i < dirs.Length; i++)
            {
                System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(dirs[i]);
                ArrayList files = new ArrayList(directory.GetFiles());
                foreach (System.IO.FileInfo f in files)
                    if (f.Extension == ".xml")
                    {

                        Update u = new Update(dirs[i] + @"\" + f);

                        // The update's LocalPath is its own folder, so each package is read from
                        // where its descriptor lies.
                        u.LocalPath = dirs[i];
                        u.FileName = f.Name;
                        updateList.Add(u);
                    }
            }
            p.session.UpdateRequest = updateList;

            p.PreProcess();

            // Start runs on its own thread here, so the loop below can poll progress while Start
            // blocks.
            Thread thread = new Thread(new ThreadStart(p.Start));

            thread.Start();
            int progress = 0;
            // Polls every 500 ms and stops at 100 percent or when the thread ends; Join then waits
            // for the thread in either case.
            do
            {
                progress = p.progress.Progress;
                System.Console.WriteLine("PROGRESS: " + progress + " %");
                Thread.Sleep(500);
            }
            while (progress < 100 && thread.IsAlive);
            thread.Join();

            p.PostProcess();

            Console.ReadLine();

        }


        #endregion
    }
}
