// The start: plays Oasis montaj's part in running a tool and no more.
// Usage: HVProfilerProExample.exe import|hvsr|grid [database.gdb]
using System;
using System.Windows.Forms;
using Geosoft.Desktop.GXNet;

namespace HVProfilerProExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string sTool = args.Length > 0 ? args[0] : "";
            try
            {
                // Montaj has the named database open in its workspace.
                if (args.Length > 1) CEDB.Load(args[1]);
                switch (sTool)
                {
                    case "import": new HVProfilerProProcessing.HVProfilerProImport().Run(); break;
                    case "hvsr": new HVProfilerProHVSRProcessing.HVProfilerProHVSRImport().Run(); break;
                    case "grid": new HVProfilerProHGenerateHVSRGrid.HVProfilerProHGenerateHVSRGrid().Run(); break;
                    default:
                        Console.Error.WriteLine("Usage: HVProfilerProExample.exe import|hvsr|grid [database.gdb]");
                        return 2;
                }
                return 0;
            }
            catch (ApplicationException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
