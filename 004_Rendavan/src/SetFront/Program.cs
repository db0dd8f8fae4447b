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
            SetFront sf = new SetFront();
            sf.GetWindow();

        }
        private void GetWindow()
        {
            //get the title for msiexec.exe
            Process[] pd = new Process[128];
        
            bool loop = true;
            pd = System.Diagnostics.Process.GetProcessesByName("msiexec");
            while (loop)
            {

                pd = System.Diagnostics.Process.GetProcessesByName("msiexec");
                for (int i = 0; i < pd.Length; i++)
                {
                 
                    if (pd[i].MainWindowTitle.Trim() != "" && (pd[i].MainWindowTitle.ToLower().Trim() != "system update" && pd[i].MainWindowTitle.ToLower().Trim() != "zalneria update retriever"))
                    {
                        IntPtr hWnd = pd[i].MainWindowHandle;
              
                        SetForegroundWindow(hWnd);
                        loop = false;
                        break;
                    }
                    
                }
               
                Thread.Sleep(300);
                
            }
        }
    }
}
