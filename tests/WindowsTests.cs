/*
 * Checks that the newest installed product is found under an upgrade code, using records written
 * to the sandbox registry. Also checks that a shell command's exit code, standard output and
 * standard error come back separately.
 */
using System;
using Dalrania.Windows;
using Microsoft.Win32;
using Dalrania.Stubs;
using Xunit;

namespace Dalrania.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void FindsTheNewestInstalledProductOfAnUpgradeCode()
        {
            Sandbox.Ensure();
            Guid upgradeCode = Guid.NewGuid(), older = Guid.NewGuid(), newer = Guid.NewGuid();
            Setup.RecordInstalled(upgradeCode, older, "Product", "1.0.0");
            // Both products share one upgrade code. The newest version, 1.2.0, is expected to win.
            Setup.RecordInstalled(upgradeCode, newer, "Product", "1.2.0");
            InstalledProduct product = InstalledProduct.FromUpgradeCode(upgradeCode);
            Assert.Equal(newer, product.ProductCode);
            Assert.Equal("Product", product.ProductName);
            Assert.Equal(new Version(1, 2, 0), product.ProductVersion);
            Assert.True(Installer.IsUpgradableProductInstalled(upgradeCode));
            // An unknown upgrade code gives false here and null below.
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
            // sh writes one line to each stream and exits with 3.
            int code = Shell.ExecuteConsoleCommand("sh", "-c \"echo out; echo err >&2; exit 3\"", out output, out error);
            Assert.Equal(3, code);
            Assert.Equal("out", output.Trim());
            Assert.Equal("err", error.Trim());
        }
    }
}
