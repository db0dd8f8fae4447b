using System;
using System.IO;
using Rendavan.Util;
using Rendavan.Util.Log;
using Xunit;

namespace ThinInstaller.Tests
{
    public class LogTests
    {
        [Fact]
        public void LoggerWritesUpdateLogInLogDirectoryAndLeavesOutMessagesBelowItsLevel()
        {
            string logDir = TestPaths.NewTempFolder() + Path.DirectorySeparatorChar;
            InfoUtilities.LogDirectory = logDir;
            InfoUtilities.LogName = string.Empty;
            // A fresh logger, so that it is built on this log directory whatever ran before.
            TestPaths.Static(typeof(RendavanLogger), "instance").SetValue(null, null);

            RendavanLogger logger = RendavanLogger.Instance;
            logger.Info("shown at the default level");
            logger.Fine("left out at the default level");
            logger.Severe("failure", new InvalidOperationException("inner cause"));

            string[] logs = Directory.GetFiles(logDir, "Update_log_*.txt");
            Assert.Single(logs);
            string text = File.ReadAllText(logs[0]);
            Assert.Contains("Thin Installer build: ", text);
            Assert.Contains("shown at the default level", text);
            Assert.Contains("inner cause", text);
            Assert.DoesNotContain("left out at the default level", text);
        }
    }
}
