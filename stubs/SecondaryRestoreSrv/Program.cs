// Stand-in for SecondaryRestoreSrv.exe, the restore server of the payload (outside code).
// It serves nothing: it appends one line to SecondaryRestoreSrv.log in its working folder, saying that it ran
// there and whether VaultDB.cfg stands beside it, and exits.
using System;
using System.IO;

namespace SecondaryRestoreSrvStub
{
    static class Program
    {
        static void Main()
        {
            string folder = Environment.CurrentDirectory;
            string cfg = File.Exists(Path.Combine(folder, "VaultDB.cfg")) ? "VaultDB.cfg found" : "VaultDB.cfg missing";
            File.AppendAllText(Path.Combine(folder, "SecondaryRestoreSrv.log"),
                "SecondaryRestoreSrv ran in " + folder + "; " + cfg + Environment.NewLine);
        }
    }
}
