// Stand-in for Windows Installer's msiexec.exe: "/i <package>" installs a stand-in package by
// writing what Windows Installer records for an installed product (see Setup.RecordInstalled),
// and "/log <file>" writes what it did. A stand-in package is a text file of Name=Value lines:
// UpgradeCode, ProductCode, Name and Version. A package it cannot read fails with 1603, as
// Windows Installer's fatal error does.
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrania.Stubs
{
    public static class MsiExec
    {
        public static int Main(string[] args)
        {
            string package = null, log = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i].Equals("/i", StringComparison.OrdinalIgnoreCase)) package = args[i + 1];
                if (args[i].Equals("/log", StringComparison.OrdinalIgnoreCase)) log = args[i + 1];
            }
            List<string> lines = new List<string> { "Installing " + package };
            int result = 0;
            try
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(package))
                    if (line.Contains("=")) fields[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                Setup.RecordInstalled(new Guid(fields["UpgradeCode"]), new Guid(fields["ProductCode"]), fields["Name"], new Version(fields["Version"]).ToString());
                lines.Add(string.Format("Installed {0} {1}", fields["Name"], fields["Version"]));
            }
            catch (Exception error)
            {
                lines.Add("Installation failed: " + error.Message);
                Console.Error.WriteLine("Installation failed: " + error.Message);
                result = 1603;
            }
            if (log != null) File.WriteAllLines(log, lines.ToArray());
            return result;
        }
    }
}
