/*
 * Polls the running msiexec processes every 300 ms and brings the first one that has a window
 * title to the foreground, skipping two excluded titles. It then stops. Main runs this wait on its
 * own thread, so it blocks until such a window appears.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
namespace SetFront
{
    public class SetFront
    {

        [DllImport("User32.DLL")]
       public static extern bool SetForegroundWindow(IntPtr hWnd);
    
        public SetFront()
        {
       
        }
        public static void Main()
        {
            SetFront setFront = new SetFront();
            setFront.GetWindow();

        }
        private void GetWindow()
        {
            //get the title for msiexec.exe
            Process[] processes;
        
            bool loop = true;
            processes = System.Diagnostics.Process.GetProcessesByName("msiexec");
            while (loop)
            {

                // The list is fetched again on each pass, so installers started later, or windows
                // that get their title later, are found.
                processes = System.Diagnostics.Process.GetProcessesByName("msiexec");
                for (int i = 0; i < processes.Length; i++)
                {
                 
                    // A process without a main window has an empty title and is skipped. The
                    // excluded titles are compared trimmed and lowercased.
                    if (processes[i].MainWindowTitle.Trim() != "" && (processes[i].MainWindowTitle.ToLower().Trim() != "system update" && processes[i].MainWindowTitle.ToLower().Trim() != "zalneria update retriever"))
                    {
                        IntPtr hWnd = processes[i].MainWindowHandle;
              
                        SetForegroundWindow(hWnd);
                        loop = false;
                        break;
                    }
                    
                }
               
                // After a match this sleep still runs once more before the loop exits.
                Thread.Sleep(300);
                
            }
        }
    }
}
