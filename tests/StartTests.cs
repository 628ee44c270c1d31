/*
 * Launches each experience class in a separate host process through UIHost.RunHost, writes
 * newline-separated commands to its standard input and asserts on the printed text. The commands
 * print properties, wait on Busy and send back. The tests pass when the expected page, property
 * and exit lines appear in the output.
 */
using System.IO;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>The three ways Media Center starts MacroTube, each in a host stand-in process of its own.</summary>
    [Collection("Experience")]
    public class StartTests
    {
        private static string Start(string className, string context, string commands)
        {
            // UIHost.Run is the first member of UIHost touched here, so it forces UIHost's static
            // constructor to finish first. That constructor installs, fills the shared data and
            // waits for the in-process experience, all before the child process starts.
            UIHost.Run(() => { });
            return UIHost.RunHost(className, context, commands);
        }

        [Fact]
        public void StartMenuLoadsEnabledProvidersOnTheServicesPageAndClosesOnBack()
        {
            // These files go into the shared Providers folder that UIHost.Install fills from the
            // sandbox web data. The test expects the two providers without Enabled='false' to be
            // listed and the disabled one to be left out.
            string providers = Path.Combine(UIHost.SharedData, "Providers");
            Directory.CreateDirectory(providers);
            File.WriteAllText(Path.Combine(providers, "first.xml"), "<VideoService Name='First' />");
            File.WriteAllText(Path.Combine(providers, "second.xml"), "<VideoService Name='Second' />");
            File.WriteAllText(Path.Combine(providers, "off.xml"), "<VideoService Name='Off' Enabled='false' />");
            try
            {
                string output = Start("MacroTube.View.MacroTubeExperience", null,
                    "wait Busy False\nprint VideoServices\nprint VideoServiceChoice.Chosen.Name\nprint State\nback\nprint State\n");
                Assert.Contains("#Experience", output);
                Assert.Contains("PAGE: resx://MacroTube/MacroTube.Resources/Library#ServicesPage", output);
                // This narrows the output to the single "VideoServices = " line, so "Off" found
                // anywhere else in the output cannot fail the check. If the line is missing,
                // IndexOf returns -1 and Substring throws, which also fails the test.
                string services = output.Substring(output.IndexOf("VideoServices = "));
                services = services.Substring(0, services.IndexOf('\n'));
                Assert.Contains("First", services);
                Assert.Contains("Second", services);
                Assert.DoesNotContain("Off", services);
                Assert.Contains("VideoServiceChoice.Chosen.Name = ", output);
                Assert.Contains("State = Active", output);
                Assert.Contains("Busy = False", output);
                // Sending back from the services page is expected to close the application, moving
                // State from Active to Closing, before the process prints CLOSED and EXIT.
                Assert.Contains("#Page.HACK_CloseApplication", output);
                Assert.Contains("State = Closing", output);
                Assert.Contains("CLOSED", output);
                Assert.Contains("EXIT", output);
            }
            finally
            {
                // Only the three files this test wrote are deleted, so the installed providers
                // stay in place for other tests.
                foreach (string name in new[] { "first.xml", "second.xml", "off.xml" })
                    File.Delete(Path.Combine(providers, name));
            }
        }

        [Fact]
        public void SettingsEntryShowsTheSettingsPage()
        {
            // The quoted "<settings>" context selects the settings entry point. Back then ends the
            // process.
            string output = Start("MacroTube.View.MacroTubeExperience", "<settings>", "wait Busy False\nback\n");
            Assert.Contains("PAGE: resx://MacroTube/MacroTube.Resources/Library#SettingsPage", output);
            Assert.DoesNotContain("#ServicesPage", output);
            Assert.Contains("EXIT", output);
        }

        [Fact]
        public void PlayerStartsOnABlackOpenTVBackground()
        {
            string output = Start("MacroTube.View.MacroTubePlaybackExperience", null,
                "wait Busy False\nprint Host.MediaCenterEnvironment.BackgroundColor\nprint Host.MediaCenterEnvironment.BackgroundMode\nback\n");
            // #FF000000 is ARGB with full alpha and zero colour channels, which is opaque black.
            Assert.Contains("Host.MediaCenterEnvironment.BackgroundColor = #FF000000", output);
            Assert.Contains("Host.MediaCenterEnvironment.BackgroundMode = OpenTV", output);
            Assert.Contains("EXIT", output);
        }
    }
}
