/*
 * Drives the list, state, command, overlay and threading helpers of the Media Center UI layer by
 * building real objects on the UI thread with UIHost.Run, then polling with UIHost.WaitFor
 * wherever work is deferred. Every test shares one hosted experience, so the overlay stack, the
 * busy count and the background logo carry over from test to test. Two private helpers use
 * reflection to reach members that only markup sees, and the private ControlState plays the part
 * of a markup control state for a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>
    /// Putting the class in the "Experience" collection makes xUnit run these tests one after
    /// another against the single hosted experience, not in parallel.
    /// </summary>
    [Collection("Experience")]
    public class LibraryTests
    {
        /// <summary>Experience.Overlays, which only markup reaches.</summary>
        private static OverlayList Overlays
        {
            // The object read under "Overlays" is cast directly, so a value of any other type
            // throws InvalidCastException here.
            get { return (OverlayList)Dalrania.Stubs.MediaCenterHost.Read("Overlays"); }
        }

        /// <summary>
        /// Looks up a non-public instance property. GetProperty returns null for a wrong name or a
        /// public property, so SetValue then throws NullReferenceException.
        /// </summary>
        private static void SetMarkupVisible(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value, null);
        }

        [Fact]
        public void ListEditorMovesRemovesAndRefocuses()
        {
            UIHost.Run(() =>
            {
                var items = new ListDataSet<string>(new[] { "a", "b", "c" });
                var editor = new ListEditorContext { Items = items };
                int refocused = 0;
                ((ICommand)editor.GetType().GetProperty("RefocusCommand", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor, null)).Invoked += (s, e) => refocused++;
                // CanEdit stays false until an EditCommand is assigned.
                Assert.False(editor.CanEdit);
                editor.EditCommand = new Command();
                Assert.True(editor.CanEdit);
                // Trace: MoveDown(0) turns a,b,c into b,a,c, and MoveUp(2) lifts c above a, giving
                // b,c,a.
                editor.MoveDown(0);
                editor.MoveUp(2);
                Assert.Equal(new[] { "b", "c", "a" }, items.Cast<string>().ToArray());
                // The first item cannot move up and the last cannot move down.
                Assert.False(editor.CanMoveUp(0));
                Assert.False(editor.CanMoveDown(2));
                editor.Index = 2;
                // Removing the selected last item (index 2 of three) pulls Index back to 1, the
                // new last item "c".
                editor.Remove(2);
                Assert.Equal(new[] { "b", "c" }, items.Cast<string>().ToArray());
                Assert.Equal(1, editor.Index);
                Assert.Equal("c", editor.Current);
                Assert.Equal(2, refocused);
                editor.Items.Add("d");
                // With b,c,d and "d" selected at index 2, removing index 0 shifts Index down to 1,
                // so the selection stays on "d".
                editor.Index = 2;
                editor.Remove(0);
                Assert.Equal(1, editor.Index);
                Assert.Equal("d", editor.Current);
                // Remove(1) leaves only "c". From then on CanRemove(0) is false, and both
                // Remove(0) calls leave "c" in place, so the editor keeps at least one item.
                editor.Remove(1);
                editor.Remove(0);
                Assert.False(editor.CanRemove(0));
                editor.Remove(0);
                Assert.Equal(new[] { "c" }, items.Cast<string>().ToArray());
            });
        }

        [Fact]
        public void ListJumperJumpsByPrefixAndForgetsAfterFiveQuietSeconds()
        {
            // The jumper is created in its own Run so the later WaitFor can poll it from the test
            // thread.
            ListJumperContext jumper = UIHost.Run(() => new ListJumperContext { List = new List<string> { "apple", "banana", "Blueberry" } });
            UIHost.Run(() =>
            {
                // "bl" matches "Blueberry" at index 2 regardless of case, because "banana" does
                // not start with it.
                jumper.Jump("bl");
                Assert.Equal(2, jumper.JumpIndex);
                // A prefix that matches nothing keeps the previous JumpIndex.
                jumper.Jump("zz");
                Assert.Equal(2, jumper.JumpIndex);
                // Empty text resets JumpIndex to -1.
                jumper.Jump("");
                Assert.Equal(-1, jumper.JumpIndex);
                // With ItemPropertyName set, matching uses each item's Length instead of the item
                // itself: apple is 5, banana 6 and Blueberry 9, so "6" finds index 1.
                jumper.ItemPropertyName = "Length";
                jumper.Jump("6");
                Assert.Equal(1, jumper.JumpIndex);
            });
            // Nothing here clears Text, so this waits for the jumper to clear its typed text by
            // itself.
            UIHost.WaitFor(() => jumper.Text.Value == "");
        }

        [Fact]
        public void SelectionListFollowsItsCurrentItem()
        {
            UIHost.Run(() =>
            {
                var list = new SelectionList<string>();
                Assert.Equal(-1, list.CurrentIndex);
                // The first Add makes that item current.
                list.Add("a");
                Assert.Equal("a", list.Current);
                list.Add("b");
                list.Add("c");
                list.NextValue();
                list.NextValue();
                Assert.Equal("c", list.Current);
                Assert.False(list.HasNextValue);
                // Stepping past the last item throws rather than wrapping around.
                Assert.Throws<Exception>(() => list.NextValue());
                // Removing the current last item moves Current back to "b".
                list.RemoveAt(2);
                Assert.Equal("b", list.Current);
                var changes = new List<string>();
                list.PropertyChanged += (sender, property) => { if (property == "Current") changes.Add(list.Current); };
                // Current follows the index, not the item. Inserting "z" at 0 gives z,a,b with
                // index 1 still current, so Current becomes "a". Removing index 0 gives a,b and
                // Current becomes "b" again.
                list.Insert(0, "z");
                list.RemoveAt(0);
                Assert.Equal(new[] { "a", "b" }, changes);
                list.Current = "a";
                Assert.False(list.HasPreviousValue);
                // Assigning a value that is not in the list throws NotSupportedException.
                Assert.Throws<NotSupportedException>(() => list.Current = "z");
                // Through IValueRange, Value is the current item.
                Assert.Equal("a", ((IValueRange)list).Value);
                list.Clear();
                Assert.Equal(-1, list.CurrentIndex);
            });
        }

        /// <summary>
        /// Reports a fixed focused, active and enabled state. Change raises HACK_PropertyChanged
        /// directly, so it is only called after the page has subscribed.
        /// </summary>
        private class ControlState : ModelItem, IControlState
        {
            public event Microsoft.MediaCenter.UI.PropertyChangedEventHandler HACK_PropertyChanged;
            public bool Active { get { return true; } }
            public bool DeepFocus { get { return false; } }
            public bool Disabled { get { return false; } }
            public bool Dormant { get { return false; } }
            public bool Enabled { get { return true; } }
            public bool Focus { get { return true; } }
            public UIState State { get { return UIState.Focus; } }
            public void Change(string property) { HACK_PropertyChanged(this, property); }
        }

        [Fact]
        public void PivotStateSetsAndControlContextFollowTheirState()
        {
            UIHost.Run(() =>
            {
                // With HideChevronsWhenDormant set, the chevrons show until State becomes Dormant.
                var pivot = new PivotContext { HideChevronsWhenDormant = true };
                Assert.True(pivot.ChevronsVisible);
                pivot.State = UIState.Dormant;
                Assert.False(pivot.ChevronsVisible);
                // Assigning null puts a default LabelTransformer in its place.
                pivot.LabelTransformer = null;
                Assert.IsType<LabelTransformer>(pivot.LabelTransformer);

                var manager = new UIStateManager();
                var prototype = new StateManagerFontSet { Active = "regular", Focus = "bold" };
                // States the set does not define come from the Prototype. Trace: the initial state
                // gives the prototype's Active "regular", DeepFocus gives its Focus "bold", and
                // Disabled gives the set's own "grey". Each change raises "Current" once.
                var fonts = new StateManagerFontSet { Prototype = prototype, StateManager = manager, Disabled = "grey" };
                var current = new List<object>();
                fonts.PropertyChanged += (s, property) => { if (property == "Current") current.Add(fonts.Current); };
                Assert.Equal("regular", fonts.Current);
                manager.State = UIState.DeepFocus;
                manager.State = UIState.Disabled;
                Assert.Equal(new object[] { "bold", "grey" }, current.ToArray());
                // With no state manager, a colour set gives its Active colour.
                Assert.Equal(new Color(255, 1, 2, 3), new StateManagerColorSet { Active = new Color(255, 1, 2, 3) }.Current);

                PageContext page = new PageContext { Title = "Title" };
                // A page without a control state reports no focus and UIState.None.
                Assert.False(page.Focus);
                Assert.Equal(UIState.None, page.State);
                var state = new ControlState();
                // ControlState is non-public because markup sets it, so reflection assigns it
                // here.
                SetMarkupVisible(page, "ControlState", state);
                var changes = new List<string>();
                page.PropertyChanged += (s, property) => changes.Add(property);
                Assert.True(page.Focus && page.Active && page.Enabled && !page.Dormant);
                Assert.Equal(UIState.Focus, page.State);
                // The page re-raises the control state's change under the same name, exactly once.
                state.Change("Focus");
                Assert.Equal(new[] { "Focus" }, changes);
            });
        }

        [Fact]
        public void CommandsRunInSequenceOnIdleWhenNotBusyAndOpenWebLinks()
        {
            var order = new List<string>();
            UIHost.Run(() =>
            {
                var sequence = new CommandSequence();
                sequence.Commands.Add(new Command(null, "", (s, e) => order.Add("first")));
                sequence.Commands.Add(new Command(null, "", (s, e) => order.Add("second")));
                // Without InvokeEachOnIdle, both commands run inside Invoke.
                sequence.Invoke();
                sequence.InvokeEachOnIdle = true;
                // With InvokeEachOnIdle set, Invoke only queues the commands. "queued", added
                // later in the same Run, therefore lands before the second "first" and "second".
                sequence.Invoke();
                order.Add("queued");
            });
            UIHost.WaitFor(() => order.Count == 5);
            Assert.Equal(new[] { "first", "second", "queued", "first", "second" }, order);

            bool invoked = false;
            UIHost.Run(() =>
            {
                // While busy, the command is held. PopBusy runs it synchronously, so invoked is
                // already true on the next line.
                UIHost.Experience.PushBusy();
                new InvokeOnNotBusyCommand { Command = new Command(null, "", (s, e) => invoked = true) }.Invoke();
                Assert.False(invoked);
                UIHost.Experience.PopBusy();
                Assert.True(invoked);

                new WebLink("Site", "http://www.dalrania.example/").Invoke();
                // The hosted environment records the navigation as "ExtensibilityUrl" followed by
                // the link's URL.
                Assert.Equal("ExtensibilityUrl http://www.dalrania.example/", AddInHost.Current.MediaCenterEnvironment.NavigatedTo);

                var content = new CommandContentContext();
                content.Pages.Add(new CommandContentContextPage { Title = "One", Source = "PageOne" });
                content.Pages.Add(new CommandContentContextPage { Title = "Two", Source = "PageTwo", Selected = true });
                // The page marked Selected becomes the content, and ContentSource ends with "#"
                // plus that page's Source.
                Assert.Equal("Two", content.ContentTitle);
                Assert.EndsWith("#PageTwo", content.ContentSource);
                // Choosing another CurrentPage clears Selected on the previous one.
                content.CurrentPage = (CommandContentContextPage)content.Pages[0];
                Assert.False(((CommandContentContextPage)content.Pages[1]).Selected);
            });
        }

        [Fact]
        public void BindableWrappersAndEventKeys()
        {
            var wrapper = new BindableWrapper();
            var changed = new List<string>();
            wrapper.PropertyChanged += (s, property) => changed.Add(property);
            wrapper.Value = 3;
            // Setting the same value again raises no second change.
            wrapper.Value = 3;
            Assert.Equal(new[] { "Value" }, changed);

            var key = new EventKey<EventHandler>("Clicked");
            int calls = 0;
            EventHandler handler = (s, e) => calls++;
            // The handler is appended twice, so the first Fire calls it twice. Remove takes one
            // copy out and the second Fire calls it once, giving 2 + 1 = 3.
            key.Append(wrapper, handler);
            key.Append(wrapper, handler);
            key.Fire(wrapper, wrapper, EventArgs.Empty);
            key.Remove(wrapper, handler);
            key.Fire(wrapper, wrapper, EventArgs.Empty);
            Assert.Equal(3, calls);
            // A type argument that is not a delegate fails when the key is constructed.
            Assert.Throws<Exception>(() => new EventKey<string>("NotADelegate"));
        }

        [Fact]
        public void OverlaysStackAndLeaveHalfASecondAfterHiding()
        {
            OverlayContext first = UIHost.Run(() => new OverlayContext("First", "caption"));
            OverlayContext second = UIHost.Run(() => new UnframedOverlayContext("Second"));
            UIHost.Run(() => { first.Show(); second.Show(); });
            // Waits until both overlays are listed and the experience is no longer busy.
            UIHost.WaitFor(() => Overlays.Count >= 2 && !UIHost.IsBusy);
            UIHost.Run(() =>
            {
                // The overlay shown last is on top at depth 0, and the earlier one is pushed back
                // to 1.
                Assert.Equal(0f, second.Depth);
                Assert.Equal(1f, first.Depth);
                Assert.True(second.IsActive && second.HideOnBack);
                Assert.True(Overlays.HasPendingOverlays);
                // The overlay name "First" has been resolved to a UI source ending in "#First".
                Assert.EndsWith("#First", first.ChildUI.Source);
                UIHost.Experience.PopOverlay();
                // Right after PopOverlay the popped overlay is still in the list; it leaves only
                // after a delay.
                Assert.Contains(second, Overlays.Cast<OverlayContext>());
            });
            // Sleeps past that delay before checking that the popped overlay has gone.
            Thread.Sleep(700);
            var removedChanges = new List<string>();
            UIHost.Run(() =>
            {
                Assert.DoesNotContain(second, Overlays.Cast<OverlayContext>());
                Assert.True(first.IsActive);
                // Once second has left the list, hiding first must raise no property change on
                // second.
                second.PropertyChanged += (sender, property) => removedChanges.Add(property);
                first.Hide();
            });
            UIHost.WaitFor(() => Overlays.Count == 0);
            Assert.False(Overlays.HasPendingOverlays);
            Assert.Empty(removedChanges);
        }

        [Fact]
        public void BackgroundAndLibraryResolveImagesAndUIs()
        {
            UIHost.Run(() =>
            {
                Library library = UIHost.Experience.Library;
                // A bare name becomes a resource URI ending in "#Page", while a full URL is passed
                // through unchanged.
                Assert.Equal("resx://MacroTube/MacroTube.Resources/Library#Page", library.ReferenceUI("Page"));
                Assert.Equal("http://other/ui", library.ReferenceUI("http://other/ui"));
                Assert.Equal("resx://MacroTube/MacroTube.Resources/Library#NoImage", library.NoImage.Source);
                // A null source gives no image.
                Assert.Null(library.LoadImage(null));
                var changes = new List<string>();
                UIHost.Experience.Background.PropertyChanged += (s, property) => changes.Add(property);
                UIHost.Experience.Background.LogoUrl = "http://www.sampletube.example/logo.png";
                Assert.Equal("http://www.sampletube.example/logo.png", UIHost.Experience.Background.Logo.Source);
                // Setting LogoUrl raises "LogoUrl" and then "Logo", and Logo's Source is that URL.
                Assert.Equal(new[] { "LogoUrl", "Logo" }, changes);
            });
        }

        [Fact]
        public void ApplicationThreadWorkAndTheQueuedWorkLimit()
        {
            var order = new List<string>();
            UIHost.Run(() =>
            {
                // Trace: the ASAP call and the zero-delay call run inline within their calls, so
                // they come first even though they were queued last. The undelayed deferral runs
                // next, and the 200 ms one runs last.
                Experience.ExecuteOnApplicationThread(() => order.Add("later"), TimeSpan.FromMilliseconds(200));
                Experience.ExecuteOnApplicationThread(() => order.Add("deferred"));
                Experience.ExecuteOnApplicationThreadASAP(() => order.Add("inline"));
                Experience.ExecuteOnApplicationThread(() => order.Add("inline too"), TimeSpan.Zero);
            });
            UIHost.WaitFor(() => order.Count == 4);
            Assert.Equal(new[] { "inline", "inline too", "deferred", "later" }, order);

            // Three priority-0 items block on their gates, and the Sleep lets them all start. The
            // lock on done also guards running and most.
            var gates = new[] { new ManualResetEvent(false), new ManualResetEvent(false), new ManualResetEvent(false) };
            int running = 0, most = 0;
            var done = new List<int>();
            foreach (ManualResetEvent gate in gates)
                Experience.QueueWork(() => { lock (done) { running++; most = Math.Max(most, running); } gate.WaitOne(); lock (done) running--; }, 0);
            Thread.Sleep(300);
            // Queued while three items are running, these do not start; the empty check two lines
            // down proves that three is the limit.
            foreach (int priority in new[] { 5, 1, 3 })
                Experience.QueueWork(() => { lock (done) done.Add(priority); }, priority);
            Thread.Sleep(300);
            lock (done) Assert.Empty(done);
            // Opening one gate frees one slot, and the waiting items then run in ascending
            // priority number: 1, 3, 5.
            gates[0].Set();
            UIHost.WaitFor(() => { lock (done) return done.Count == 3; });
            // The remaining gates are opened so the blocked workers finish.
            gates[1].Set();
            gates[2].Set();
            Assert.Equal(3, most);
            Assert.Equal(new[] { 1, 3, 5 }, done);
            Assert.Equal("1.0", UIHost.Experience.FriendlyVersion);
        }
    }
}
