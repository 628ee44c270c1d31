using Dalrania.Collections;
using Dalrania.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Dalrania.MediaCenter.Service
{
    public class RegisteredProduct : MarshalByRefObject,
        Remoting.IRegisteredProduct
    {
        private static string DownloadFilenameTemplate =
            string.Format(
                "{0}\\Dalrania\\Media Center Support Service\\Downloads\\{{0}}.{{1}}.msi",
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// The placeholders are the web service host, ClientID, UpgradeCode, the installed (not the
        /// upgrade) version, and "Win32" or "Win64".
        /// </summary>
        private static string DownloadUrlTemplate =
            "http://{0}/Download.aspx?ClientID={1}&ProductID={2}&Version={3}&OS={4}";

        /// <summary>
        /// UpgradeVersion starts here, so IsUpgradeAvailable stays false until a check reports a
        /// higher version.
        /// </summary>
        private static Version NoVersion = new Version("0.0.0.0");

        /// <summary>
        /// InstalledProduct is the editable half of this class. It is not readonly
        /// because additional installations of this product need a new Object to 
        /// reflect the new state of this product.
        /// </summary>
        private InstalledProduct InstallerProduct;

        /// <summary>
        /// The upgradeCode the specifies which product is being monitored. This is
        /// basically the key of this object. It is readonly because there is no known
        /// reason to change this with the CustomAction architecture. If this
        /// architecture were to change, removing this readonly would allow a product
        /// to be reconfigured without having to remove and readd it.
        /// </summary>
        private readonly Guid _upgradeCode;

        /// <summary>
        /// true when the remote product's latest information should be downloaded
        /// automatically; otherwise false.
        /// </summary>
        private bool _automaticCheck = false;

        /// <summary>
        /// true when automatic updates should be downloaded automatically when
        /// available; otherwise false.
        /// </summary>
        private bool _automaticDownload = false;

        /// <summary>
        /// true when automatic updates should be upgraded automatically when available;
        /// otherwise false.
        /// </summary>
        private bool _automaticUpgrade = false;

        /// <summary>
        /// When IsUpgradeAvailable is true, this is the version of DownloadedUpgrade.
        /// </summary>
        private Version _downloadedVersion = NoVersion;

        /// <summary>
        /// true when an upgrade is being downloaded from a remote server;
        /// otherwise false.
        /// </summary>
        private bool _isUpgradeDownloading = false;

        /// <summary>
        /// true when an update is being installed; otherwise false.
        /// </summary>
        private bool _isUpgradeInstalling = false;

        /// <summary>
        /// The last time that the remote server was contacted for version information.
        /// </summary>
        private DateTime _lastCheck = DateTime.Now.AddYears(-1);

        /// <summary>
        /// true when UpgradeVersion upgrade/version has been downloaded; otherwise false.
        /// </summary>
        private bool _upgradeDownloaded = false;

        /// <summary>
        /// Unchanged signature used to detect if the upgrade has changed.
        /// </summary>
        private byte[] _upgradeSignature = null;

        /// <summary>
        /// The last version of the product that was found remotely.
        /// </summary>
        private Version _upgradeVersion = NoVersion;

        /// <summary>
        /// _upgradeCode must be set before LoadConfiguration, because the configuration node is
        /// looked up by UpgradeCode.
        /// </summary>
        internal RegisteredProduct(Guid upgradeCode)
        {
            // Get the information for this product from the local machine.
            InstallerProduct = InstalledProduct.FromUpgradeCode(upgradeCode);

            // Save the UpgradeCode. This will remain constant for all product upgrades.
            _upgradeCode = upgradeCode;

            // Load other configuration from local registry.
            LoadConfiguration();
        }

        /// <summary>
        /// Gets or sets the AutomaticCheck configuration setting. Setting this value to
        /// true will cause QueueCheckForUpgrade() to be called immediately.
        /// </summary>
        /// <value>
        /// True the remote product's latest information should be downloaded automatically; 
        /// otherwise false.
        /// </value>
        public bool AutomaticCheck
        {
            get
            {
                return _automaticCheck;
            }
            set
            {
                // Only a real change is saved. Setting the current value again neither writes the
                // registry nor queues a check.
                if (_automaticCheck != value)
                {
                    _automaticCheck = value;
                    this.SaveConfiguration();
                    if (value)
                        QueueCheckForUpgrade();
                }
            }
        }

        /// <summary>
        /// Gets or sets the AutomaticDownload configuration setting. Setting this value
        /// to true will cause QueueDownloadUpgrade() to be called immediately.
        /// </summary>
        /// <value>
        /// true when automatic updates should be downloaded automatically when
        /// available; otherwise false.
        /// </value>
        public bool AutomaticDownload
        {
            get
            {
                return _automaticDownload;
            }
            set
            {
                if (_automaticDownload != value)
                {
                    _automaticDownload = value;
                    this.SaveConfiguration();
                    // A download is queued only if an upgrade is already known to exist. Otherwise
                    // it waits for the next check.
                    if (value && IsUpgradeAvailable)
                        QueueDownloadUpgrade();
                }
            }
        }

        /// <summary>
        /// Gets or sets the AutomaticUpgrade configuration setting.
        /// </summary>
        /// <value>
        /// true when automatic updates should be upgraded automatically when available;
        /// otherwise false.
        /// </value>
        public bool AutomaticUpgrade
        {
            get
            {
                return _automaticUpgrade;
            }
            set
            {
                // Unlike the other two settings, turning this on queues nothing by itself.
                // Installs happen through SetUpgradeVersion or the server's timer.
                if (_automaticUpgrade != value)
                {
                    _automaticUpgrade = value;
                    this.SaveConfiguration();
                }
            }
        }

        /// <summary>
        /// Gets the ClientID in the local registry.
        /// </summary>
        /// <value>Returns a System.Guid.</value>
        public Guid ClientID
        {
            get
            {
                return MediaCenterSupportService.Current.ClientID;
            }
        }

        /// <summary>
        /// Gets the locally install version of the product.
        /// </summary>
        public Version InstalledVersion
        {
            get
            {
                return InstallerProduct.ProductVersion;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether an upgrade is currently being downloaded 
        /// from a remote server.
        /// </summary>
        /// <value>
        /// true when an upgrade is being downloaded from a remote server; otherwise false.
        /// </value>
        public Boolean IsUpgradeDownloading
        {
            get
            {
                return _isUpgradeDownloading;
            }
        }

        public Boolean IsUpgradeInstalling
        {
            get
            {
                return _isUpgradeInstalling;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether an upgrade is currently available from a 
        /// remote server. This is determined by comparing the InstalledVersion to the
        /// UpgradeVersion to see which is greater.
        /// </summary>
        /// <value>
        /// true when there is an upgrade available from a remote server;
        /// otherwise false.
        /// </value>
        public Boolean IsUpgradeAvailable
        {
            get
            {
                return InstalledVersion < UpgradeVersion;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether the remote upgrade has been downloaded from a 
        /// remote server and verified, and is not currently being downloaded.
        /// </summary>
        /// <value>
        /// true when UpgradeVersion upgrade has been downloaded;
        /// otherwise false.
        /// </value>
        public Boolean IsUpgradeDownloaded
        {
            get
            {
                // Not downloaded while a download is running, or once the installed version has
                // caught up with UpgradeVersion.
                return !IsUpgradeDownloading && IsUpgradeAvailable && _upgradeDownloaded;
            }
        }

        /// <summary>
        /// Indicates whether the current process is 64-bit.
        /// </summary>
        /// <returns>true if process is 64 bit code; otherwise, false.</returns>
        public static Boolean IsWin64
        {
            get
            {
                // This reflects the process, not the OS. A 32-bit process on 64-bit Windows picks
                // the 32-bit signature and asks for "Win32".
                return IntPtr.Size == 8;
            }
        }

        /// <summary>
        /// Gets the local time of the last update check.
        /// </summary>
        public DateTime LastUpgradeCheck
        {
            get { return _lastCheck; }
            internal set { _lastCheck = value; }
        }

        /// <summary>
        /// Gets the ProductCode of the local product. This is different with every install.
        /// It can be used to uninstall the product directly with a command.
        /// </summary>
        public Guid ProductCode
        {
            get
            {
                return InstallerProduct.ProductCode;
            }
        }

        private ProductsWebService.Products WebService
        {
            get
            {
                return RegisteredProductsServer.ProductsWebService;
            }
        }

        /// <summary>
        /// Unchanged identifier used to detect and download upgrades.
        /// </summary>
        public Guid UpgradeCode
        {
            get
            {
                return _upgradeCode;
            }
        }

        /// <summary>
        /// Unchanged signature used to detect if the upgrade has changed.
        /// </summary>
        private byte[] UpgradeSignature
        {
            get
            {
                return _upgradeSignature;
            }
        }

        /// <summary>
        /// Gets the version of an upgrade that was last found on a remote server.
        /// </summary>
        public Version UpgradeVersion
        {
            get
            {
                return _upgradeVersion;
            }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        public string Name
        {
            get
            {
                return InstallerProduct.ProductName;
            }
        }

        /// <summary>
        /// Updates the AutomaticCheck, AutomaticDownload, and AutomaticUpgrade properties and
        /// saves them to the local machine.
        /// </summary>
        /// <param name="autoCheck">
        /// Turns the AutomaticCheck configuration value on and off.
        /// </param>
        /// <param name="autoDownload">
        /// Turns the AutomaticDownload configuration value on and off.
        /// </param>
        /// <param name="autoInstall">
        /// Turns the AutomaticUpgrade configuration value on and off.
        /// </param>
        internal void Configure(Boolean autoCheck, Boolean autoDownload, Boolean autoInstall)
        {
            // The fields are set directly, bypassing the property setters. Nothing is queued here,
            // only saved once.
            _automaticCheck = autoCheck;
            _automaticDownload = autoDownload;
            _automaticUpgrade = autoInstall;
            this.SaveConfiguration();
        }

        /// <summary>
        /// Both null, or the same array, counts as equal. Exactly one null never does.
        /// </summary>
        private Boolean Equal(byte[] a, byte[] b)
        {
            if (a == b)
                return true;
            else if (a == null || b == null)
                return false;
            else if (a.Length != b.Length)
                return false;
            else
                for (int i = 0; i < a.Length; i++)
                    if (a[i] != b[i])
                        return false;
            return true;
        }

        public Boolean CheckForUpgrade()
        {
            MediaCenterSupportService.Current.Log(
                "Checking upgrade status: {0} ({1})...",
                Name,
                UpgradeCode);

            try
            {
                // The installed version is sent as a string.
                ProductsWebService.Product info = WebService.GetUpgradeInformation(
                    ClientID,
                    UpgradeCode,
                    InstalledVersion.ToString());

                // Check for failure (not localized since it will go into the logs)
                if (info == null)
                {
                    MediaCenterSupportService.Current.Log(
                        string.Format("Update not being served: {0} ({1})", Name, UpgradeCode),
                        EventLogEntryType.Warning);
                    // A null reply returns before _lastCheck is updated, so the hourly timer asks
                    // again on its next tick.
                    return false;
                }

                // Parse product information into appropriate members.
                SetUpgradeVersion(new Version(info.Version), IsWin64 ? info.Signature64 : info.Signature32);
                MediaCenterSupportService.Current.Log(
                    "Upgrade status: {0} ({1}), Available: {2}, Downloaded: {3}",
                    Name,
                    UpgradeCode,
                    IsUpgradeAvailable,
                    IsUpgradeDownloaded);
            }
            catch (Exception ex)
            {
                MediaCenterSupportService.Current.Log(
                    string.Format("Upgrade check failed: {0} ({1})", Name, UpgradeVersion),
                    ex);
            }

            // We contacted the web service so store the time we did so.
            _lastCheck = DateTime.Now;

            // Return true when an upgrade is available.
            return IsUpgradeAvailable;
        }

        [MethodImpl(MethodImplOptions.Synchronized)] // one download at a time; the next finds it done
        public Boolean DownloadUpgrade()
        {
            // Callers such as the timer may call this with nothing to fetch. That case just
            // returns false.
            if (IsUpgradeDownloaded || !IsUpgradeAvailable)
            {
                MediaCenterSupportService.Current.Log(
                    "Nothing to download: {0} ({1}, {2}, {3}, {4})...",
                    Name,
                    InstalledVersion,
                    UpgradeVersion,
                    IsUpgradeDownloaded,
                    IsUpgradeAvailable);
                return false;
            }

            try
            {
                MediaCenterSupportService.Current.Log(
                    "Downloading upgrade: {0} ({1})...",
                    Name,
                    UpgradeVersion);
                // The outer finally clears this flag on every exit path, so IsUpgradeDownloaded
                // cannot stay blocked after a failure.
                _isUpgradeDownloading = true;

                // Declare local variables used to cleanup on error
                string tempFile = Path.GetTempFileName();
                try
                {
                    // The download goes to a temp file and only reaches the download folder after
                    // its SHA-256 matches the signature. A file that fails verification is never
                    // moved into place.
                    using (WebClient wc = new WebClient())
                        wc.DownloadFile(GetDownloadUrl(), tempFile);
                    MediaCenterSupportService.Current.Log(
                        "Upgrade downloaded, verifying: {0} ({1})...",
                        Name,
                        UpgradeVersion);
                    if (Verify(tempFile))
                    {
                        // Previous file may be downloaded, but not verified. Remove it before
                        // copying the latest one in place.
                        if (File.Exists(GetDownloadFilename()))
                        {
                            // File.Move does not overwrite an existing target, so an earlier file
                            // with the same name and version has to be deleted first.
                            File.Delete(GetDownloadFilename());
                        }
                        File.Move(tempFile, GetDownloadFilename());
                        _upgradeDownloaded = true;
                        MediaCenterSupportService.Current.Log(
                            "Download complete: {0} ({1})",
                            Name,
                            UpgradeVersion);
                        return true;
                    }
                    else
                        MediaCenterSupportService.Current.Log(
                            "Download verification failed: {0} ({1})",
                            Name,
                            UpgradeVersion);
                }
                catch (Exception ex)
                {
                    MediaCenterSupportService.Current.Log(
                        string.Format(
                            "Download failed: {0} ({1}) from {2} to {3}",
                            Name,
                            UpgradeVersion,
                            GetDownloadUrl(),
                            tempFile),
                        ex);
                }
                finally
                {
                    // Cleanup. This code should work, either way since File.Delete won't
                    // throw when the file is not present.
                    try
                    {
                        // After a successful move, tempFile no longer exists and this is skipped.
                        // Errors here are swallowed so they cannot hide the result.
                        if (File.Exists(tempFile)) File.Delete(tempFile);
                    }
                    catch
                    { }
                }
            }
            finally
            {
                _isUpgradeDownloading = false;
            }
            return false;
        }

        private string GetDownloadFilename()
        {
            string localFilename =
                string.Format(DownloadFilenameTemplate, this.Name, this.UpgradeVersion);
            if (!Directory.Exists(Path.GetDirectoryName(localFilename)))
                Directory.CreateDirectory(Path.GetDirectoryName(localFilename));
            return localFilename;
        }

        private String GetDownloadUrl()
        {
            return String.Format(
                DownloadUrlTemplate,
                new Uri(this.WebService.Url).Host, // on the server that hosts the web service for registrations
                this.ClientID,
                this.UpgradeCode,
                this.InstalledVersion,
                IsWin64 ? "Win64" : "Win32");
        }

        [MethodImpl(MethodImplOptions.Synchronized)] // one install at a time; the next finds it done
        public Boolean InstallUpgrade()
        {
            // This covers the running-download, no-upgrade and unverified cases in one test.
            if (!IsUpgradeDownloaded)
                return false;

            // Configure a place for the output of the command to go.
            string logTempFile = Path.GetTempFileName();
            try
            {
                MediaCenterSupportService.Current.Log("Installing upgrade: {0} ({1})", Name, UpgradeCode);
                _isUpgradeInstalling = true;

                // Run the actual command. Error will be 0 when INSTALL returns success, and
                // there is a difference between success with and without a reboot. In the case
                // where a reboot is needed during this operation, there is no way to tell 
                // BUT since the messagebox says that Windows has to be rebooted, it must not 
                // matter, since the machine will have to be rebooted either way.
                String stdOut, stdError;

                if (Shell.ExecuteConsoleCommand(
                    "msiexec.exe",
                    string.Format(
                        "/quiet /log \"{0}\" /i \"{1}\"",
                        logTempFile,
                        GetDownloadFilename()),
                    out stdOut,
                    out stdError) == 0)
                {
                    // Refresh all the product information since we have changed details about 
                    // the client with this install.
                    InstallerProduct = InstalledProduct.FromUpgradeCode(this.UpgradeCode);
                    MediaCenterServer.NotifyUpdated();
                    MediaCenterSupportService.Current.Log("Ugrade installed: {0} ({1})", Name, InstalledVersion);
                    // A new installed version is sent on the next check, so the server can offer
                    // the following upgrade.
                    if (AutomaticCheck)
                        QueueCheckForUpgrade();
                    return true;
                }
                else
                {
                    // Used to format the output log file.
                    StringBuilder logContents = new StringBuilder();
                    // Reading the msiexec log is best effort. Any failure leaves it empty and the
                    // error entry below is still written.
                    try
                    {
                        if (File.Exists(logTempFile))
                        {
                            // Read the log file.
                            using (StreamReader sr = new StreamReader(logTempFile))
                            {
                                logContents.Append(sr.ReadToEnd());
                            }
                        }
                    }
                    catch
                    { }

                    MediaCenterSupportService.Current.Log(
                        string.Format(
                            "Upgrade failed: {0} ({1}, {2}, {3})\r\n\tOutput:\r\n{4} \r\n\tErrors:\r\n{5} \r\n\tLog Contents:\r\n{6} ",
                            ProductCode,
                            UpgradeVersion,
                            GetDownloadFilename(),
                            logTempFile,
                            Format.Indent(Format.RemoveTrailingWhitespace(stdOut), 2),
                            Format.Indent(Format.RemoveTrailingWhitespace(stdError), 2),
                            Format.Indent(Format.RemoveTrailingWhitespace(logContents.ToString()), 2)),
                        EventLogEntryType.Error);
                }
            }
            finally
            {
                _isUpgradeInstalling = false;
                try
                {
                    File.Delete(logTempFile);
                }
                catch
                { }
            }
            return false;
        }

        private void LoadConfiguration()
        {
            // Retrieve the information for this product from the configuration mechanism.
            using (Node configurationNode = RegisteredProductsServer.GetConfiguration(this, false))
            {
                // Each setting defaults to true when the registry has no value for it.
                _automaticCheck = (Boolean)configurationNode.GetAttribute("AutomaticCheck", true);
                _automaticDownload = (Boolean)configurationNode.GetAttribute("AutomaticDownload", true);
                _automaticUpgrade = (Boolean)configurationNode.GetAttribute("AutomaticUpgrade", true);
            }
        }

        private void SaveConfiguration()
        {
            using (Node node = RegisteredProductsServer.GetConfiguration(this, true))
            {
                // Save the product with new information.
                node.Attributes["AutomaticCheck"] = AutomaticCheck;
                node.Attributes["AutomaticDownload"] = AutomaticDownload;
                node.Attributes["AutomaticUpgrade"] = AutomaticUpgrade;
            }
        }

        internal void QueueCheckForUpgrade()
        {
            ThreadPool.QueueUserWorkItem(delegate { CheckForUpgrade(); });
        }

        internal void QueueDownloadUpgrade()
        {
            ThreadPool.QueueUserWorkItem(delegate { DownloadUpgrade(); });
        }

        internal void QueueInstallUpgrade()
        {
            ThreadPool.QueueUserWorkItem(delegate { InstallUpgrade(); });
        }

        internal void SetUpgradeVersion(Version upgradeVersion, byte[] upgradeSignature)
        {
            // Acts only when the version or signature actually changed. A repeated check with the
            // same answer neither re-hashes the file nor queues work again.
            if (!Equal(_upgradeSignature, upgradeSignature) ||
                UpgradeVersion != upgradeVersion)
            {
                _upgradeVersion = upgradeVersion;
                _upgradeSignature = upgradeSignature;

                // Verify the existing installer when it might have changed.
                _upgradeDownloaded = Verify(GetDownloadFilename());

                // At most one follow-up is queued. An install waits until a later call or the
                // server timer finds the verified download.
                if (AutomaticDownload && IsUpgradeAvailable && !IsUpgradeDownloaded)
                {
                    QueueDownloadUpgrade();
                }
                else if (AutomaticUpgrade && IsUpgradeDownloaded)
                {
                    QueueInstallUpgrade();
                }
            }
        }

        /// <summary>
        /// A missing file fails quietly. Only a present file whose hash does not match is logged.
        /// With no signature known yet, no file can pass.
        /// </summary>
        private Boolean Verify(string filename)
        {
            if (File.Exists(filename))
            {
                // Does the file signature match the description of the upgrade?
                // Calculate the signature of the upgrade file.
                using (SHA256 sha = SHA256.Create())
                using (FileStream fs = File.OpenRead(filename))
                    if (Equal(UpgradeSignature, sha.ComputeHash(fs)))
                        return true; // When the signature matches, it is valid
                MediaCenterSupportService.Current.Log("Verification failed: {0} ({1})", Name, filename);
            }
            return false;
        }
    }
}
