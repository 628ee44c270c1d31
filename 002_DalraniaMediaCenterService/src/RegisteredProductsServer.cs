using Dalrania.Collections;
using Dalrania.MediaCenter.Service.ProductsWebService;
using Dalrania.Windows;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Text;
using System.Threading;

namespace Dalrania.MediaCenter.Service
{
    public class RegisteredProductsServer : MarshalByRefObject,
        Remoting.IRegisteredProducts
    {
        private static readonly Guid _id = new Guid("{EBD63037-21C4-4552-8C98-BDF19E474BA5}");

        private static bool _immediateInstall = false;
        private static List<RegisteredProduct> _registeredProducts =
            new List<RegisteredProduct>();

        private static Timer CheckTimer;

        internal static Products ProductsWebService = new Products();

        /// <summary>
        /// When the registry has no ServiceUrl, the URL built into the web service proxy is kept.
        /// </summary>
        static RegisteredProductsServer()
        {
            // Get the web service URL for the registered products. When we get
            // a unique clientID for this service we should save the ID and only
            // initialize the products when we have one (and retrieve the cached
            // value if one exists and connectivity has issues). If the server
            // ever gets down, this could happen.
            using (Node writableConfigurationNode =
                RegistryNode.Create(
                Registry.LocalMachine,
                @"SOFTWARE\Dalrania\Dalrania.MediaCenter.Service\" + typeof(RegisteredProductsServer).Name))
            {
                ProductsWebService.Url = (string)writableConfigurationNode.GetAttribute(
                    "ServiceUrl",
                    ProductsWebService.Url);
            }
        }

        internal RegisteredProductsServer()
        {
        }

        private static IList<RegisteredProduct> Products
        {
            get
            {
                // A copy taken under the lock, so a product added or removed meanwhile does not
                // break an enumeration.
                lock (_registeredProducts)
                {
                    return _registeredProducts.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the ClientID contained in the local registry. If the value is not already
        /// configured in the local machine's registry, this function will generate a new
        /// one and write it to the local registry.
        /// </summary>
        public static Guid ClientID
        {
            get { return Service.ClientID; }
        }

        private static MediaCenterSupportService Service
        {
            get { return MediaCenterSupportService.Current; }
        }

        /// <summary>
        /// Adds (registers) a new product to the list of active drivers/apps to update. This will
        /// save all active products to the service configuration passed in as configurationNode.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <param name="autoCheck">
        /// Indicates the product should check for upgrades.
        /// </param>
        /// <param name="autoDownload">
        /// Indicates the product upgrade should be downloaded automatically when available.
        /// </param>
        /// <param name="autoInstall">
        /// Indicates the product should be installed automatically when available.
        /// </param>
        internal static RegisteredProduct AddProduct(
            Guid upgradeCode,
            bool autoCheck,
            bool autoDownload,
            bool autoInstall)
        {
            // Validate that the product code is not already registered.
            RegisteredProduct product = FindProduct(upgradeCode);
            // The installed check comes first, so no configuration node is written for a product
            // that is not installed.
            if (product == null)
            {
                // Note that this does NOT check to see if the server is serving updates
                // for this product.
                if (!Windows.Installer.IsUpgradableProductInstalled(upgradeCode))
                    throw new Exception(string.Format("Upgradable product not installed: {0}", upgradeCode));

                // Write the attribute values to the local file and create defaults
                // for keys that are not present. Note that this needed to be added here
                // since the default values are not in the defaults.xml file and putting
                // them there could install outdated values.
                GetConfiguration(upgradeCode, true).Dispose();

                // Create the product registration information.
                product = new RegisteredProduct(upgradeCode);

                // The product is listed before Configure runs, so FindProduct can see it while its
                // settings are written.
                lock (_registeredProducts)
                {
                    _registeredProducts.Add(product);
                }

                Service.Log("Added product: " + upgradeCode);

                // Configure automatic updates and set these properties.
                product.Configure(autoCheck, autoDownload, autoInstall);

                return product;
            }
            else
                throw new Exception(string.Format("Product already exists: {0}", upgradeCode));
        }

        /// <summary>
        /// Checks for remote upgrades and downloads all remote upgrades.
        /// </summary>
        private static void CheckForUpdates()
        {
            // Queues a check for every product with AutomaticCheck, however recently it was last
            // checked.
            foreach (RegisteredProduct product in Products)
            {
                if (product.AutomaticCheck)
                {
                    product.QueueCheckForUpgrade();
                }
            }
        }

        private static void CheckTimerCallback(object state)
        {
            // One time value is used for the whole pass, so every product is judged against the
            // same day and hour.
            DateTime now = DateTime.Now;

            foreach (RegisteredProduct product in Products)
            {
                // Check once per day
                if (product.AutomaticCheck &&
                    product.LastUpgradeCheck < now.AddDays(-1))
                {
                    product.QueueCheckForUpgrade();
                }
                else if (product.AutomaticDownload && !product.IsUpgradeDownloaded)
                {
                    product.QueueDownloadUpgrade();
                }
                else if (product.IsUpgradeDownloaded &&
                         (_immediateInstall || (now.Hour > 2 && now.Hour < 5)))
                {
                    product.QueueInstallUpgrade();
                }
            }
        }

        /// <summary>
        /// Configures an existing product in the list of active drivers/apps to update.
        /// This will configure the product or create it if it doesn't already exist.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <param name="autoCheck">
        /// Indicates the product should check for upgrades.
        /// </param>
        /// <param name="autoDownload">
        /// Indicates the product upgrade should be downloaded automatically when available.
        /// </param>
        /// <param name="autoInstall">
        /// Indicates the product should be installed automatically when available.
        /// </param>
        [MethodImpl(MethodImplOptions.Synchronized)] // one caller at a time, so a product is added once
        internal static bool ConfigureProduct(
            Guid upgradeCode,
            bool autoCheck,
            bool autoDownload,
            bool autoInstall)
        {
            RegisteredProduct product = FindProduct(upgradeCode);

            // An unknown code is added, and AddProduct throws when the product is not installed.
            // An existing code is reconfigured in place. Success always returns true.
            if (product == null)
                AddProduct(upgradeCode, autoCheck, autoDownload, autoInstall);
            else
            {
                product.Configure(autoCheck, autoDownload, autoInstall);
            }
            return true;
        }

        /// <summary>
        /// Gets a registered product object based upon the upgrade code specified.
        /// </summary>
        /// <param name="upgradeCode">The unique code for the product.</param>
        /// <returns>A RegisteredProduct object, or null if it is not found.</returns>
        private static RegisteredProduct FindProduct(Guid upgradeCode)
        {
            // The search runs under the list lock so it never enumerates while another thread adds
            // or removes a product.
            lock (_registeredProducts)
            {
                foreach (RegisteredProduct product in _registeredProducts)
                {
                    if (product.UpgradeCode == upgradeCode)
                        return product;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a RegisteredProduct object for a specific product.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <returns>
        /// A RegisteredProduct object for the specific upgradeCode specified in the
        /// upgradeCode parameter.
        /// </returns>
        internal static RegisteredProduct GetProduct(Guid upgradeCode)
        {
            return FindProduct(upgradeCode);
        }

        /// <summary>
        /// Gets the single configuration object that manages the service configuration
        /// for all RegisteredProducts objects and the service itself.
        /// </summary>
        /// <param name="writable">Determines if the configuration value is writable.</param>
        /// <returns>A Node that holds the service configuration.</returns>
        internal static Node GetConfiguration(bool writable)
        {
            return Service.GetConfiguration(typeof(RegisteredProductsServer).Name, writable);
        }

        /// <summary>
        /// Gets the configuration node for a specific product registration.
        /// </summary>
        /// <param name="product">
        /// A RegisteredProduct object for this registered product.
        /// </param>
        /// <param name="writable">Determines if the configuration value is writable.</param>
        /// <returns>A Node that can be used to configure this product.</returns>
        internal static Node GetConfiguration(RegisteredProduct product, bool writable)
        {
            return GetConfiguration(product.UpgradeCode, writable);
        }

        /// <summary>
        /// Gets the configuration node for a specific product registration.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <param name="writable">Determines if the configuration value is writable.</param>
        /// <returns>A Node that can be used to configure this product.</returns>
        internal static Node GetConfiguration(Guid upgradeCode, bool writable)
        {
            // "B" formats the code as lowercase hex in braces. LoadConfiguration parses the same
            // key names back with new Guid, and RemoveProduct deletes them by the same format.
            return GetConfiguration(writable)["RegisteredProducts"][upgradeCode.ToString("B")];
        }

        /// <summary>
        /// Determines whether a product code is being managed.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <returns>True when the product is being managed; otherwise false.</returns>
        internal static Boolean IsProductConfigured(Guid upgradeCode)
        {
            return FindProduct(upgradeCode) != null;
        }

        /// <summary>
        /// Start runs this before the timer and the remoting endpoint exist, so no other thread
        /// touches the list yet.
        /// </summary>
        private static void LoadConfiguration()
        {
            Service.Log("Loading configuration...");

            // Try to get the service configuration node defined in the local registry setup
            using (Node configurationNode = GetConfiguration(false))
            {
                // Check for errors and silently fail by not restoring any configured products.
                if (configurationNode != null)
                {
                    // Cache flag values.
                    _immediateInstall = (Boolean)configurationNode.GetAttribute("ImmediateInstall", false);

                    // Restore products from the service configuration.
                    if (configurationNode.HasChild("RegisteredProducts"))
                    {
                        foreach (Node child in configurationNode["RegisteredProducts"])
                        {
                            // Check to see if the product key is valid. log an error otherwise.
                            try
                            {
                                // A child name that is not a GUID throws here. It is logged and
                                // the remaining products still load.
                                Guid upgradeCode = new Guid(child.Name);

                                // Check to see if the product is installed and skip if it
                                // is not installed. The registration will be restored when
                                // the product is reinstalled or reconfigured.
                                if (Windows.Installer.IsUpgradableProductInstalled(upgradeCode))
                                {
                                    _registeredProducts.Add(new RegisteredProduct(upgradeCode));
                                }
                                else
                                {
                                    Service.Log(
                                        string.Format("Product is not currently installed: {0}", child.Name),
                                        EventLogEntryType.Warning);
                                }
                            }
                            catch (Exception ex)
                            {
                                Service.Log(
                                    "Could not configure product for key: " + child.Name,
                                    ex);
                            }
                        }
                    }
                }
            }

            // Print the final results of loaded products.
            StringBuilder data = new StringBuilder();
            // Each use of Products takes a fresh copy under the lock.
            if (Products.Count == 0)
            {
                data.Append("No products.");
            }
            else
            {
                foreach (RegisteredProduct product in Products)
                {
                    data.AppendLine(
                        string.Format("{0} ({1}), AutoCheck: {2}, AutoDownload: {3}, AutoInstall: {4}",
                        product.Name,
                        product.UpgradeCode,
                        product.AutomaticCheck,
                        product.AutomaticDownload,
                        product.AutomaticUpgrade));
                }
            }
            Service.Log(
                string.Format("Loaded configuration:\r\n{0}",
                              Format.Indent(data.ToString(), 2)));
        }

        public static void Start()
        {
            try
            {
                // Loading comes first. The timer's zero due time fires a tick at once, and that
                // tick must already see the restored products. If loading throws, neither the
                // timer nor the endpoint is set up.
                LoadConfiguration();
                // Hourly, so a download follows its check and an install falls in the night hours.
                CheckTimer = new Timer(CheckTimerCallback, null, TimeSpan.Zero, TimeSpan.FromHours(1));
                // SingleCall creates a new instance per remote call. All state lives in static
                // members.
                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(RegisteredProductsServer),
                    "RegisteredProducts",
                    WellKnownObjectMode.SingleCall);
                Service.Log("Registered product server started.");
            }
            catch (Exception ex)
            {
                Service.Log("Could not start registered product server.", ex);
            }
        }

        /// <summary>
        /// Registers use of product to verify which products are currently being used and the
        /// versions in use on each system.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        /// <param name="version">The version of the product in use.</param>
        internal static void RegisterUse(Guid upgradeCode, Version version)
        {
            // Calls the web service directly on the caller's thread, so its failures reach the
            // caller.
            ProductsWebService.NotifyUsage(ClientID, upgradeCode, version.ToString());
        }

        /// <summary>
        /// Removes (unregisters) a product from the list of active drivers/apps to update.
        /// This will save all active products to the service configuration passed in as
        /// configurationNode.
        /// </summary>
        /// <param name="upgradeCode">
        /// This is the unique ID assigned to all versions of this product for all languages.
        /// This value is specific to Dalrania, but is also used to store the generic version
        /// files for specific OSes.
        /// </param>
        internal static Boolean RemoveProduct(Guid upgradeCode)
        {
            // Find the registered product.
            RegisteredProduct product = FindProduct(upgradeCode);
            if (product != null)
            {
                // Remove the download and property and update the application configuration.
                using (Node configurationNode = GetConfiguration(true))
                {
                    // The product leaves the list first, so the timer stops queuing work for it. A
                    // RegisteredProduct still held by a caller or a queued work item keeps
                    // running.
                    lock (_registeredProducts)
                    {
                        _registeredProducts.Remove(product);
                    }

                    // Remove any cached product configuration (may not exist).
                    if (configurationNode["RegisteredProducts"].HasChild(upgradeCode.ToString("B")))
                    {
                        configurationNode["RegisteredProducts"].RemoveChild(upgradeCode.ToString("B"));
                    }
                }
                return true;
            }
            else
                throw new Exception(string.Format("Product not configured: {0}", upgradeCode));
        }

        bool Remoting.IRegisteredProducts.AddProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall)
        {
            // A remote Add goes through ConfigureProduct, so adding an already registered product
            // reconfigures it instead of throwing.
            return ConfigureProduct(upgradeCode, autoCheck, autoDownload, autoInstall);
        }

        bool Remoting.IRegisteredProducts.ConfigureProduct(Guid upgradeCode, bool autoCheck, bool autoDownload, bool autoInstall)
        {
            return ConfigureProduct(upgradeCode, autoCheck, autoDownload, autoInstall);
        }

        Remoting.IRegisteredProduct Remoting.IRegisteredProducts.GetProduct(Guid upgradeCode)
        {
            return GetProduct(upgradeCode);
        }

        bool Remoting.IRegisteredProducts.IsProductConfigured(Guid upgradeCode)
        {
            return IsProductConfigured(upgradeCode);
        }

        bool Remoting.IRegisteredProducts.IsProductInstalled(Guid upgradeCode)
        {
            return Windows.Installer.IsUpgradableProductInstalled(upgradeCode);
        }

        void Remoting.IRegisteredProducts.RegisterUse(Guid upgradeCode, Version version)
        {
            RegisterUse(upgradeCode, version);
        }

        bool Remoting.IRegisteredProducts.RemoveProduct(Guid upgradeCode)
        {
            return RemoveProduct(upgradeCode);
        }
    }
}
