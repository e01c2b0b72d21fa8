// Stand-in launcher for Mono: starts SerialEventPump over the program's open forms, then runs
// TALVALIO's own entry point (Program.Main) on this thread. On Windows run TALVALIO.exe itself.
using System;
using System.Windows.Forms;

namespace SerialEvents
{
    static class Launcher
    {
        [STAThread]
        static void Main()
        {
            using (new SerialEventPump(() => Application.OpenForms))
            {
                typeof(TALVALIO.Form1).Assembly.EntryPoint.Invoke(null, null);
            }
        }
    }
}
