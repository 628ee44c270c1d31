/*
 * Checks that button presses raised with MediaCenterHost.PressButton reach the handlers on
 * UIHost.Experience.RemoteControlButtonPress, and that each handler is told whether the press came
 * from a remote. It also checks that the handlers' order and return values decide which of them
 * run. Each press goes through UIHost.Run. Every test removes its handlers in a finally block,
 * because the experience is shared by the whole Experience collection.
 */
using System.Collections.Generic;
using Dalrania.MediaCenter.UI;
using Dalrania.Stubs;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>
    /// xUnit never runs classes of one collection at the same time, so these tests don't overlap
    /// others that use UIHost.Experience.
    /// </summary>
    [Collection("Experience")]
    public class RemoteControlTests
    {
        /// <summary>
        /// The first test expects presses from Remote to set IsRemoteKey and presses from Keyboard
        /// not to.
        /// </summary>
        private const string Remote = @"\\?\HID#VID_045E&PID_006D#7&1f2e3d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        private const string Keyboard = @"\\?\HID#VID_046D&PID_C31C&MI_00#7&2a3b4c&0&0000#{884b96c3-56ef-11d1-bc8c-00a0c91405dd}";

        private static void Press(ushort button, string device)
        {
            // Raises the press inside UIHost.Run, as the other tests in the collection do with
            // every experience call.
            UIHost.Run(() => MediaCenterHost.PressButton(button, device));
        }

        [Fact]
        public void ButtonsReachTheListenersWithTheirDevice()
        {
            var pressed = new List<string>();
            // Returning false leaves the press unhandled, so this listener never stops later ones;
            // it records the button and the IsRemoteKey flag as one string.
            RemoteControlButtonPressDelegate listener = (experience, button) => { pressed.Add(button + " " + experience.IsRemoteKey); return false; };
            UIHost.Experience.RemoteControlButtonPress += listener;
            try
            {
                Press((ushort)RemoteControlButton.Start, Remote);
                Press((ushort)RemoteControlButton.Details, Keyboard);
                // The Guide press is expected to fail and write to the console. Console.Out is
                // swapped to capture it, and the finally restores it even if the press throws.
                var console = new System.IO.StringWriter();
                var original = System.Console.Out;
                System.Console.SetOut(console);
                try { Press((ushort)RemoteControlButton.Guide, @"\\?\HID#VID_045E"); }
                finally { System.Console.SetOut(original); }
                Assert.Contains("Error reading raw input", console.ToString());
                // Guide is absent: a press whose device input can't be read reaches no listener.
                Assert.Equal(new[] { "Start True", "Details False" }, pressed);
            }
            finally
            {
                UIHost.Experience.RemoteControlButtonPress -= listener;
            }
        }

        [Fact]
        public void AListenerThatHandlesTheButtonStopsTheOnesAfterIt()
        {
            var called = new List<string>();
            RemoteControlButtonPressDelegate first = (experience, button) => { called.Add("first"); return false; };
            // Listeners run in the order they were added. first returns false and lets the press
            // go on; second returns true, which marks it handled, so third is never called.
            RemoteControlButtonPressDelegate second = (experience, button) => { called.Add("second"); return true; };
            RemoteControlButtonPressDelegate third = (experience, button) => { called.Add("third"); return true; };
            UIHost.Experience.RemoteControlButtonPress += first;
            UIHost.Experience.RemoteControlButtonPress += second;
            UIHost.Experience.RemoteControlButtonPress += third;
            try
            {
                Press((ushort)RemoteControlButton.MyVideos, Remote);
                Assert.Equal(new[] { "first", "second" }, called);
            }
            finally
            {
                UIHost.Experience.RemoteControlButtonPress -= first;
                UIHost.Experience.RemoteControlButtonPress -= second;
                UIHost.Experience.RemoteControlButtonPress -= third;
            }
        }
    }
}
