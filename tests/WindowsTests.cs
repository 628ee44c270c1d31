using System;
using Dalrania.Windows;
using Microsoft.Win32;
using Xunit;

namespace Dalrania.Tests
{
    public class InstallerTests
    {
        /// <summary>Records an installed product as Windows Installer does.</summary>
        public static void RecordInstalled(Guid upgradeCode, Guid productCode, string name, string version)
        {
            Sandbox.Ensure();
            string packedUpgrade = PackedGuid(upgradeCode);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\Installer\UpgradeCodes\" + packedUpgrade))
                key.SetValue(PackedGuid(productCode), "");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + productCode.ToString("B").ToUpperInvariant()))
            {
                key.SetValue("DisplayName", name);
                key.SetValue("DisplayVersion", version);
            }
        }

        private static string PackedGuid(Guid guid)
        {
            string n = guid.ToString("N").ToUpperInvariant();
            string result = Reverse(n.Substring(0, 8)) + Reverse(n.Substring(8, 4)) + Reverse(n.Substring(12, 4));
            for (int i = 16; i < 32; i += 2)
                result += n[i + 1].ToString() + n[i];
            return result;
        }

        private static string Reverse(string text)
        {
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        [Fact]
        public void FindsTheNewestInstalledProductOfAnUpgradeCode()
        {
            Guid upgradeCode = Guid.NewGuid(), older = Guid.NewGuid(), newer = Guid.NewGuid();
            RecordInstalled(upgradeCode, older, "Product", "1.0.0");
            RecordInstalled(upgradeCode, newer, "Product", "1.2.0");
            InstalledProduct product = InstalledProduct.FromUpgradeCode(upgradeCode);
            Assert.Equal(newer, product.ProductCode);
            Assert.Equal("Product", product.ProductName);
            Assert.Equal(new Version(1, 2, 0), product.ProductVersion);
            Assert.True(Installer.IsUpgradableProductInstalled(upgradeCode));
            Assert.False(Installer.IsUpgradableProductInstalled(Guid.NewGuid()));
            Assert.Null(InstalledProduct.FromUpgradeCode(Guid.NewGuid()));
        }
    }

    public class ShellTests
    {
        [Fact]
        public void ReturnsExitCodeAndOutputOfACommand()
        {
            string output, error;
            int code = Shell.ExecuteConsoleCommand("sh", "-c \"echo out; echo err >&2; exit 3\"", out output, out error);
            Assert.Equal(3, code);
            Assert.Equal("out", output.Trim());
            Assert.Equal("err", error.Trim());
        }
    }
}
