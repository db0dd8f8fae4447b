using System;
using System.IO;
using System.Text;

namespace Rendavan.Util
{
    /// <summary>
    /// Summary description for MultiWriter.
    /// </summary>
    internal class MultiWriter : IDisposable
    {
        private FileStream[] streams;
        private string[] names;
        private bool outputToConsole;
        private int streamCount = 0;
        private bool disposed = false;

        // Constructor
        public MultiWriter(string[] fileNames, bool outToConsole)
        {
            try
            {
                outputToConsole = outToConsole;
                // Cloned so later changes to the caller's array do not change the names kept here.
                names = (string[])fileNames.Clone();
                streamCount = fileNames.Length;
                streams = new FileStream[streamCount];
                // If opening one file throws, the slots from it on stay null, and WriteLine and
                // Dispose skip them.
                for (int i = 0; i < streams.Length; i++)
                    streams[i] = new FileStream(names[i], FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }   // End of constructor

        // WriteLine
        public void WriteLine(string text)
        {
            text += System.Environment.NewLine;
            // Bytes go straight to the FileStreams with no buffering layer, so each line is
            // written through in UTF-8.
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            for (int i = 0; i < streams.Length; i++)
                if (streams[i] != null)
                    streams[i].Write(bytes, 0, bytes.Length);
            if (outputToConsole)
            {
                // Replaces Console.Out on every call that writes to the console, so other Console
                // output also goes through this auto-flushing writer.
                StreamWriter consoleWriter = new StreamWriter(Console.OpenStandardOutput());
                consoleWriter.AutoFlush = true;
                Console.SetOut(consoleWriter);
                Console.Write(text);
            }
        }   // End of WriteLine

        // Close
        public void Close()
        {
            Dispose();
        }   // End of Close

        // Dispose
        public void Dispose()
        {
            // Dispose of resources held by this instance.
            Dispose(true);

            // Suppress finalization of this disposed instance.
            GC.SuppressFinalize(this);
        }   // End of Dispose

        // Protected implementation of Dispose pattern. 
        protected void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    // Only the explicit Dispose closes the streams; from the finalizer the
                    // FileStreams may already be finalized, so they are left alone.
                    if (disposing)
                    {
                        for (int i = 0; i < streams.Length; i++)
                            if (streams[i] != null)
                                streams[i].Close();
                        // signal that the object has been disposed of
                        disposed = true;
                    }
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex);
            }
        }   // End of Dispose

        // Finalize - called if Dispose was not despite the fact
        // we derived from an IDisposable class.
        ~MultiWriter()
        {
            Dispose(false);
        }   // End of Finalize

    }   // End of class MultiWriter
}   // End of namespace Rendavan.Util
