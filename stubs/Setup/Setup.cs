// Stand-in for the installers of MacroTube and of the Dalrania Media Center support service: it
// writes the registry values those installers write (install paths, the keys the service
// publishes, Media Center's entry points, and what Windows Installer records for an installed
// product). Usage: Setup.exe <MacroTube folder> <service folder>
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Dalrania.Stubs
{
    public static class Setup
    {
        public static readonly Guid MacroTubeUpgradeCode = new Guid("67D3B81C-83CD-4e92-A0A3-453AF26B0125");
        private static readonly Guid MacroTubeProductCode = new Guid("3F2A8C61-5D7E-4B90-A1C4-7E6D2B9F0A13");
        private const string MediaCenter = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center";
        private const string EntryPoints = MediaCenter + @"\Extensibility\Entry Points";

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Setup.exe <MacroTube folder> <service folder>");
                return 2;
            }
            Install(Path.GetFullPath(args[0]), Path.GetFullPath(args[1]));
            Console.WriteLine("Installed MacroTube in {0} and the support service in {1}", args[0], args[1]);
            return 0;
        }

        public static void Install(string macroTubeFolder, string serviceFolder)
        {
            foreach (string application in new[] { "MacroTube", "MacroTube Player" })
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dalrania\" + application))
                {
                    key.SetValue("InstallPath", macroTubeFolder);
                    key.SetValue("IsDevelopmentEnvironment", 0, RegistryValueKind.DWord);
                }
            }
            string addIn = "MacroTube.View.MacroTubeExperience, MacroTube";
            WriteEntryPoint("{714D0272-3B98-4D7D-BF24-9A5E998D5432}", "MacroTube", addIn, null, "True");
            WriteEntryPoint("{CE16A676-2200-45dd-B8E1-339B58AEEDA1}", "macrotube settings", addIn, "<settings>", "False");
            WriteEntryPoint("{0B68058A-7FDD-4600-95E0-C845C0567425}", "MacroTube", addIn, null, "True");
            Version version = AssemblyName.GetAssemblyName(Path.Combine(macroTubeFolder, "MacroTube.dll")).Version;
            RecordInstalled(MacroTubeUpgradeCode, MacroTubeProductCode, "MacroTube", version.ToString());

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service"))
                key.SetValue("InstallPath", serviceFolder);
            // The keys MacroTube asks the service for, formed as MacroTube forms them here.
            string[] published = {
                MediaCenter + @"\Start Menu\Applications",
                Path.Combine(MediaCenter + @"\Extensibility\Categories", @"Dalrania\MacroTube"),
                EntryPoints };
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service\LocalMachineRegistryServer"))
                key.SetValue("RegisteredKeys", published, RegistryValueKind.MultiString);
        }

        private static void WriteEntryPoint(string id, string title, string addIn, string context, string enabled)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(EntryPoints + @"\" + id))
            {
                key.SetValue("AppId", MacroTubeUpgradeCode.ToString("B"));
                key.SetValue("AddIn", addIn);
                key.SetValue("Title", title);
                key.SetValue("Enabled", enabled);
                if (context != null) key.SetValue("Context", context);
            }
        }

        /// <summary>
        /// What Windows Installer records for an installed product: its product code, packed,
        /// under its upgrade code, and its name and version under the product code.
        /// </summary>
        public static void RecordInstalled(Guid upgradeCode, Guid productCode, string name, string version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + Pack(upgradeCode)))
                key.SetValue(Pack(productCode), "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode.ToString("B").ToUpperInvariant()))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", version);
            }
        }

        /// <summary>
        /// Windows Installer's packed GUID: the first three groups reversed, the two hex digits of
        /// each later byte swapped.
        /// </summary>
        private static string Pack(Guid guid)
        {
            string hex = guid.ToString("N").ToUpperInvariant();
            char[] packed = new char[32];
            int[] groups = { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
            int start = 0;
            foreach (int length in groups)
            {
                for (int i = 0; i < length; i++)
                    packed[start + i] = hex[start + length - 1 - i];
                start += length;
            }
            return new string(packed);
        }
    }
}
