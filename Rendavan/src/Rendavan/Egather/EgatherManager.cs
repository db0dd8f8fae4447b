/*
 * Keeps one EgatherParser for the complete gather in static fields, so the external tool runs only
 * on the first access to Egather or after InvalidateEgather clears the cache. Both paths take
 * completeLock, so concurrent callers wait while one run is in progress and then receive the
 * cached parser. A run that throws leaves the cache null, so the next access runs the tool again.
 */
using Telrevex.Util.Log;
using System;

namespace Rendavan.Egather
{
    public class EgatherManager
    {
        private const string EGATHER_COMPLETE = "COMPLETE";
        private const string EGATHER_MINIMAL = "MINIMAL";

        private static EgatherExecutor eExecutor = null;
        private static EgatherParser eParser = null;
        private static EgatherParser eParserMinimal = null;
        private static Rendavan.Util.Log.RendavanLogger logger = Rendavan.Util.Log.RendavanLogger.Instance;

        // serialize calls to egather, enforced by GetEgatherParser().
        private static object completeLock = new object();

        static EgatherManager()
        {
            eExecutor = new EgatherExecutor();
            eParser = null;
            eParserMinimal = null;
        }

        /// <summary>
        /// Gets the egather parser for the full gather information
        /// </summary>
        public static EgatherParser Egather
        {
            get { return GetEgatherParser(EGATHER_COMPLETE); }
        }

        /// <summary>
        /// Only the COMPLETE type is handled; any other string skips the switch and returns null
        /// without running the tool.
        /// </summary>
        private static EgatherParser GetEgatherParser(string type)
        {
            EgatherParser tempEgatherParser = null;
            lock (completeLock)
            {
                if (eExecutor == null)
                    eExecutor = new EgatherExecutor();

                try
                {
                    switch (type)
                    {
                        case EGATHER_COMPLETE:
                            if (eParser == null)
                            {
                                logger.Logger.Log(Level.Info, "Running egather complete.....");
                                tempEgatherParser = eParser = eExecutor.ExecuteEgatherComplete();
                            }
                            else
                                return eParser;
                            break;
                    }
                }
                catch (Exception e)
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.Severe, "Unable to execute egather");
                    throw e;
                }

                return tempEgatherParser;
            }
        }

        /// <summary>
        /// Taking the same lock means a clear cannot interleave with a run in progress; the next
        /// Egather access then starts a fresh gather.
        /// </summary>
        public static void InvalidateEgather()
        {
            lock (completeLock)
            {
                if (eParser != null)
                    eParser = null;
                if (eParserMinimal != null)
                    eParserMinimal = null;
            }
        }

        public static void Main()
        {
        }

    }
}
