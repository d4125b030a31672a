using System;
using System.Windows.Forms;

namespace EasyHost
{
    public static class Program
    {
        // -debug opens the debug window instead of connecting the device and the SIP client
        [STAThread]
        public static void Main(string[] args)
        {
            Settings.isDebugMode = Array.IndexOf(args, "-debug") >= 0;
            Application.Run(new FormMain());
        }
    }
}
