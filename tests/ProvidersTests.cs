/*
 * Tests the provider manager page against the sandboxed web service: listing offered and installed
 * providers, installing and uninstalling them, behaviour while the service is down, and updating
 * an installed provider at start. OpenManageProviders opens the page on the UI thread and waits
 * for the busy state to end, so that the service's answer has been merged before any test reads
 * the list.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MacroTube.Model;
using MacroTube.View;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class ProvidersTests
    {
        /// <summary>
        /// Providers are installed into this folder under SharedData.
        /// </summary>
        private static readonly string Providers = Path.Combine(UIHost.SharedData, "Providers");

        /// <summary>Opens "manage providers" and waits for the web service's answer to be merged.</summary>
        private static ManageProvidersPageContext OpenManageProviders()
        {
            ManageProvidersPageContext page = UIHost.Run(() =>
            {
                UIHost.Experience.EditProviders();
                // EditProviders pushes the manage page; its context is read from the last page in
                // the session.
                return (ManageProvidersPageContext)PageSession.Current.Pages.Last().UIProperties["Context"];
            });
            UIHost.WaitFor(() => !UIHost.IsBusy);
            return page;
        }

        private static VideoServiceReference Find(ManageProvidersPageContext page, string id)
        {
            return UIHost.Run(() => page.AvailableProviders.Find(provider => provider.ID == id));
        }

        [Fact]
        public void ListsOfferedAndInstalledProvidersAndInstallsAndUninstalls()
        {
            // Uninstalls first, so the test starts with OtherTube not installed, whatever earlier
            // tests left.
            UIHost.Run(() => MacroTubeModel.Current.UninstallVideoService("http://services.vendor.example/Providers/othertube.xml"));
            Assert.False(File.Exists(Path.Combine(Providers, "othertube.xml")));
            // The offered versions are read alike where a comma separates decimals.
            CultureInfo culture = UIHost.Run(() => Thread.CurrentThread.CurrentCulture);
            // The culture is set on the UI thread while the page loads, and restored in finally
            // even if opening fails.
            UIHost.Run(() => Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE"));
            ManageProvidersPageContext page;
            try
            {
                page = OpenManageProviders();
            }
            finally
            {
                UIHost.Run(() => Thread.CurrentThread.CurrentCulture = culture);
            }
            Assert.Equal(new[] { "OtherTube", "SampleTube" }, UIHost.Run(() => page.AvailableProviders.Cast<VideoServiceReference>().Select(p => p.Name).ToArray()));
            VideoServiceReference other = Find(page, "othertube");
            Assert.True(Find(page, "sampletube").IsInstalled);
            Assert.False(other.IsInstalled);
            Assert.Equal("Cooking clips", other.Description);
            // The version is read as 1.0 even under a culture that writes decimals with a comma.
            Assert.Equal(new Version(1, 0), other.Version);

            UIHost.Run(() => page.InstallProvider(other));
            UIHost.WaitFor(() => other.IsInstalled && !UIHost.IsBusy);
            Assert.True(File.Exists(Path.Combine(Providers, "othertube.xml")));
            // Installing also adds the provider to the experience's VideoServices.
            Assert.Contains("OtherTube", UIHost.Run(() => UIHost.Experience.VideoServices.Cast<VideoService>().Select(s => s.Name).ToArray()));
            // Reading Image downloads the provider's icon into the folder, so the png is waited
            // for.
            UIHost.Run(() => other.Image);
            UIHost.WaitFor(() => File.Exists(Path.Combine(Providers, "othertube.png")));

            UIHost.Run(() => page.UninstallProvider(other));
            UIHost.WaitFor(() => !other.IsInstalled && !UIHost.IsBusy);
            // Uninstalling deletes every othertube file, including the icon.
            Assert.Empty(Directory.GetFiles(Providers, "othertube.*"));

            // OtherTube is installed again and the page is left, so OtherTube is installed when
            // later tests run.
            UIHost.Run(() => page.InstallProvider(other));
            UIHost.WaitFor(() => other.IsInstalled && !UIHost.IsBusy);
            UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
        }

        [Fact]
        public void WithTheWebServiceDownTheListStaysAndBusyEnds()
        {
            Sandbox.StopWeb();
            try
            {
                ManageProvidersPageContext page = OpenManageProviders();
                // With the service down, the list stays empty and the busy state still ends.
                Assert.Equal(0, UIHost.Run(() => page.AvailableProviders.Count));
                Assert.False(UIHost.IsBusy);
            }
            finally
            {
                Sandbox.StartWeb();
                // Starts the web again and leaves the page in finally, so later tests find both as
                // they were.
                UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
            }
        }

        [Fact]
        public void AnInstalledProviderUpdatesItselfOnTheNextStart()
        {
            string offered = Path.Combine(Sandbox.WebData, "providers", "sampletube.xml");
            string local = Path.Combine(Providers, "sampletube.xml");
            string original = File.ReadAllText(offered);
            // Runs the shared host once before the offered file is changed.
            UIHost.Run(() => { });
            File.WriteAllText(offered, original.Replace("Version=\"1.0\"", "Version=\"1.5\""));
            try
            {
                // Starts a new host with a script that waits for busy to end, polls until the
                // local copy holds version 1.5, then goes back.
                UIHost.RunHost("MacroTube.View.MacroTubeExperience", null, "wait Busy False\n",
                    () => File.ReadAllText(local).Contains("Version=\"1.5\""), "back\n");
                Assert.Contains("Version=\"1.5\"", File.ReadAllText(local));
            }
            finally
            {
                // Puts the offered file back, so other tests see version 1.0 again.
                File.WriteAllText(offered, original);
            }
        }
    }
}
