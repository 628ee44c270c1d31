/*
 * Runs the support service inside the test process and checks it through the remoting clients
 * RegisteredProducts and LocalMachineRegistryWriter. It covers product registration, usage
 * reports, upgrade downloads and installs, and which registry keys may be written. ServiceHost's
 * static constructor prepares the sandbox, installs from the test assembly's folder and calls the
 * service's non-public OnStart by reflection. Restart and Tick reach private members of
 * RegisteredProductsServer by reflection to replay a new start and a timer tick. The test classes
 * share the one service and the served web data, so both are in the Service collection.
 */
using System;
using System.Reflection;
using Dalrania.MediaCenter.Remoting;
using Dalrania.MediaCenter.Service;
using Dalrania.Stubs;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>The support service, started in this process as mono-service starts it.</summary>
    public static class ServiceHost
    {
        public static readonly MediaCenterSupportService Service;

        static ServiceHost()
        {
            // Sandbox must be set up first, so that the registry, home folder and proxy point at
            // the test folders before the service reads them.
            Sandbox.Ensure();
            string folder = System.IO.Path.GetDirectoryName(typeof(ServiceHost).Assembly.Location);
            Setup.Install(folder, folder);
            Service = new MediaCenterSupportService();
            // OnStart isn't public, so it is found by reflection and given an empty string array
            // as its arguments.
            typeof(MediaCenterSupportService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Service, new object[] { new string[0] });
        }

        /// <summary>
        /// The body is empty, so a call only runs the static constructor, and only the first time.
        /// </summary>
        public static void Ensure() { }

        /// <summary>What the next start of the service does with the registered products: reload them and tick.</summary>
        public static void Restart()
        {
            Type server = typeof(RegisteredProductsServer);
            // The server's private static product list. Clearing it and then calling
            // LoadConfiguration rebuilds it from the saved configuration, as a new start would.
            System.Collections.IList products = (System.Collections.IList)server.GetField("_registeredProducts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Held as AddProduct holds it, so a product the experience adds meanwhile waits.
            lock (products)
            {
                products.Clear();
                server.GetMethod("LoadConfiguration", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            }
            Tick();
        }

        /// <summary>One tick of the service's check timer.</summary>
        public static void Tick()
        {
            // The callback takes the timer's state argument, passed here as null.
            typeof(RegisteredProductsServer).GetMethod("CheckTimerCallback", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Gives up after 30 seconds even if the condition never holds. Callers assert the
            // condition again afterwards, so a timeout fails the test rather than hanging it.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!condition() && DateTime.UtcNow < end)
                System.Threading.Thread.Sleep(50);
        }
    }

    [Collection("Service")]
    public class ServiceTests
    {
        [Fact]
        public void StartedServersAnswerThroughTheRemotingClients()
        {
            ServiceHost.Ensure();
            Guid upgradeCode = Guid.NewGuid();
            // Recording the product with Setup is what makes IsProductInstalled true; a fresh Guid
            // that was never recorded gives false.
            Setup.RecordInstalled(upgradeCode, Guid.NewGuid(), "Installed Product", "2.0.0");
            Assert.True(RegisteredProducts.IsServiceAvailable);
            Assert.True(RegisteredProducts.IsProductInstalled(upgradeCode));
            Assert.False(RegisteredProducts.IsProductInstalled(Guid.NewGuid()));
            Assert.True(LocalMachineRegistryWriter.IsServiceAvailable);
        }
    }
}

namespace Dalrania.Tests
{
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;

    [Collection("Service")]
    public class ServiceJobTests
    {
        /// <summary>
        /// The tests look for downloaded packages here, named as product name, version and .msi.
        /// </summary>
        private static readonly string Downloads = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Dalrania", "Media Center Support Service", "Downloads");

        [Fact]
        public void RegisteredProductsAreKeptAcrossRestartsUntilRemoved()
        {
            ServiceHost.Ensure();
            Guid code = Guid.NewGuid();
            // Configuring a product that Setup hasn't recorded as installed throws.
            Assert.ThrowsAny<Exception>(() => RegisteredProducts.ConfigureProduct(code, false, false, false));
            Setup.RecordInstalled(code, Guid.NewGuid(), "Test Product", "1.0.0");
            Assert.True(RegisteredProducts.ConfigureProduct(code, false, true, false));
            // Restart reloads from the saved configuration, so finding the product afterwards,
            // with AutomaticCheck false and AutomaticDownload true, shows that the configuration
            // was saved.
            ServiceHost.Restart();
            Assert.True(RegisteredProducts.IsProductConfigured(code));
            IRegisteredProduct product = RegisteredProducts.GetProduct(code);
            Assert.Equal("Test Product", product.Name);
            Assert.Equal(new Version(1, 0, 0), product.InstalledVersion);
            Assert.False(product.AutomaticCheck);
            Assert.True(product.AutomaticDownload);

            RegisteredProducts.RegisterUse(code, new Version(1, 0, 0));
            string clientID;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrania"))
                clientID = (string)key.GetValue("ClientID");
            // Usage reaches the web server later, so the test waits for the request in the web
            // log. The line carries the ClientID stored under SOFTWARE\Dalrania.
            ServiceHost.WaitFor(() => Sandbox.WebLog.Contains(code.ToString() + " 1.0.0"));
            Assert.Contains("USAGE " + clientID + " " + code + " 1.0.0", Sandbox.WebLog);

            Assert.True(RegisteredProducts.RemoveProduct(code));
            ServiceHost.Restart();
            // Once removed, the product is no longer loaded by a restart.
            Assert.False(RegisteredProducts.IsProductConfigured(code));
        }

        [Fact]
        public void UpgradesAreDownloadedVerifiedAndInstalledOnTheNextStart()
        {
            ServiceHost.Ensure();
            Guid code = new Guid("A54E1B7C-2F3D-4C8E-9B61-0D7F5E3A2C48");
            Setup.RecordInstalled(code, Guid.NewGuid(), "Sample Product", "1.0.0.0");
            string download = Path.Combine(Downloads, "Sample Product.2.0.0.0.msi");
            // Deleted first, so a file left by an earlier run can't satisfy the wait.
            if (File.Exists(download)) File.Delete(download);
            RegisteredProducts.ConfigureProduct(code, true, true, true);
            ServiceHost.Restart();
            ServiceHost.WaitFor(() => File.Exists(download));
            Assert.Equal(File.ReadAllText(Path.Combine(Sandbox.WebData, "packages", "sampleproduct-2.0.0.0.msi")), File.ReadAllText(download));
            Assert.Equal(new Version(1, 0, 0, 0), RegisteredProducts.GetProduct(code).InstalledVersion);

            // RefreshApplications.log in the test folder is checked as a sign of the install. It
            // is deleted first for the same reason as the download.
            string refreshed = Path.Combine(Path.GetDirectoryName(typeof(ServiceJobTests).Assembly.Location), "RefreshApplications.log");
            if (File.Exists(refreshed)) File.Delete(refreshed);
            ServiceHost.Restart();
            // The second restart installs the downloaded package, and InstalledVersion becomes
            // 2.0.0.0.
            ServiceHost.WaitFor(() => RegisteredProducts.GetProduct(code).InstalledVersion == new Version(2, 0, 0, 0));
            Assert.Equal(new Version(2, 0, 0, 0), RegisteredProducts.GetProduct(code).InstalledVersion);
            ServiceHost.WaitFor(() => File.Exists(refreshed));
            Assert.True(File.Exists(refreshed));
            RegisteredProducts.RemoveProduct(code);
        }

        [Fact]
        public void ATamperedDownloadIsNotKeptAndAFailedInstallIsLogged()
        {
            ServiceHost.Ensure();
            Guid code = Guid.NewGuid();
            string package = Path.Combine(Sandbox.WebData, "packages", "tampered-" + code + ".msi");
            // The test writes its own package into the served data in key=value lines, so that it
            // can change the package after the service has seen it.
            File.WriteAllText(package, "UpgradeCode=" + code.ToString("B") + "\nName=Tampered\nVersion=3.0.0.0\n");
            Setup.RecordInstalled(code, Guid.NewGuid(), "Tampered", "1.0.0.0");
            string download = Path.Combine(Downloads, "Tampered.3.0.0.0.msi");
            if (File.Exists(download)) File.Delete(download);
            // Check only, with no download, so the restart merely learns of version 3.0.0.0.
            RegisteredProducts.ConfigureProduct(code, true, false, false);
            ServiceHost.Restart();
            ServiceHost.WaitFor(() => RegisteredProducts.GetProduct(code).UpgradeVersion == new Version(3, 0, 0, 0));
            // The package changes on the server after the service recorded it. With download
            // turned on and one tick, verification is expected to reject it, log the failure and
            // keep no file.
            File.AppendAllText(package, "Extra=changed on the server\n");
            RegisteredProducts.ConfigureProduct(code, true, true, false);
            ServiceHost.Tick();
            ServiceHost.WaitFor(() => Sandbox.ServiceLog.Contains("Download verification failed: Tampered"));
            Assert.Contains("Download verification failed: Tampered", Sandbox.ServiceLog);
            Assert.False(File.Exists(download));

            // With all three flags on, one restart downloads the current package and the next
            // tries to install it. The test expects that install to fail, be logged and leave
            // InstalledVersion at 1.0.0.0.
            RegisteredProducts.ConfigureProduct(code, true, true, true);
            ServiceHost.Restart();
            ServiceHost.WaitFor(() => File.Exists(download));
            ServiceHost.Restart();
            ServiceHost.WaitFor(() => Sandbox.ServiceLog.Contains("Upgrade failed"));
            Assert.Contains("Installation failed", Sandbox.ServiceLog);
            Assert.Equal(new Version(1, 0, 0, 0), RegisteredProducts.GetProduct(code).InstalledVersion);
            RegisteredProducts.RemoveProduct(code);
        }

        [Fact]
        public void OnlyPublishedKeysAreHandedOutWritable()
        {
            ServiceHost.Ensure();
            // Install is run again from the UI host's folder before the Entry Points key is asked
            // for.
            Setup.Install(UIHost.Folder, UIHost.Folder);
            string entryPoints = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Media Center\Extensibility\Entry Points";
            using (RegistryKey key = LocalMachineRegistryWriter.GetKey(entryPoints))
                key.SetValue("Written", "by the service");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(entryPoints))
                Assert.Equal("by the service", key.GetValue("Written"));
            // A key that isn't published, such as Run, throws NotSupportedException instead of
            // being handed out.
            Assert.Throws<NotSupportedException>(() => LocalMachineRegistryWriter.GetKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"));
        }
    }
}
