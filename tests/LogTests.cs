/*
 * Checks the logger and the MultiWriter type, reaching private members through reflection. The
 * first test sets the log directory, clears the cached logger instance so it is rebuilt there,
 * then checks the one Update_log_*.txt file. That file must hold the build line, the Info text and
 * the inner exception's message, but not the Fine text. The second test builds a MultiWriter over
 * one path that can be opened and one that cannot.
 */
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

        // One output file cannot be opened: the others are still written, and closed at Dispose.
        [Fact]
        public void MultiWriterWritesTheFilesItCouldOpen()
        {
            string folder = TestPaths.NewTempFolder();
            string opened = Path.Combine(folder, "a.txt");
            Type type = typeof(RendavanLogger).Assembly.GetType("Rendavan.Util.MultiWriter");
            // The missing folder is never created, so b.txt cannot be opened.
            object writer = Activator.CreateInstance(type, new string[] { opened, Path.Combine(folder, "missing", "b.txt") }, false);

            type.GetMethod("WriteLine").Invoke(writer, new object[] { "line" });
            ((IDisposable)writer).Dispose();

            // a.txt holds exactly the one line, ended by the platform newline.
            Assert.Equal("line" + System.Environment.NewLine, File.ReadAllText(opened));
        }
    }
}
