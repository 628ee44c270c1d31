/*
 * Tests the shared in-process experience through UIHost on the application thread: idle work
 * order, busy counting and page history. It also tests PropertyKey storage and ListDataSet
 * sorting, neither of which needs the experience.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrania.Collections;
using Dalrania.MediaCenter.UI;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so they cannot interleave on the
    /// one shared experience.
    /// </summary>
    [Collection("Experience")]
    public class ExperienceTests
    {
        [Fact]
        public void IdleWorkRunsByPriorityOneItemAPass()
        {
            var order = new List<string>();
            // All five items are queued within one Run call. The expected order depends only on
            // priority, with the default priority acting as Normal and equal priorities kept in
            // queue order ("normal 1" before "normal 2").
            UIHost.Run(() =>
            {
                var experience = UIHost.Experience;
                experience.ExecuteOnIdle(() => order.Add("low"), Priority.Low);
                experience.ExecuteOnIdle(() => order.Add("normal 1"));
                experience.ExecuteOnIdle(() => order.Add("high"), Priority.High);
                experience.ExecuteOnIdle(() => order.Add("preempt"), Priority.Preempt);
                experience.ExecuteOnIdle(() => order.Add("normal 2"), Priority.Normal);
            });
            // WaitFor polls on the application thread every 20 ms and throws TimeoutException
            // after 30 seconds.
            UIHost.WaitFor(() => order.Count == 5);
            Assert.Equal(new[] { "preempt", "high", "normal 1", "normal 2", "low" }, order);
        }

        [Fact]
        public void BusyFollowsPushAndPopAndRefusesAnExtraPop()
        {
            var changes = new List<string>();
            UIHost.Run(() =>
            {
                var experience = UIHost.Experience;
                // The handler reads IsBusy at the moment of each Busy notification.
                PropertyChangedEventHandler record = (sender, property) => { if (property == "Busy") changes.Add(UIHost.IsBusy ? "busy" : "idle"); };
                experience.PropertyChanged += record;
                // Only the 0→1 and 1→0 transitions are expected to notify. The nested push and pop
                // add nothing, which gives exactly "busy", "idle".
                experience.PushBusy();
                experience.PushBusy();
                experience.PopBusy();
                experience.PopBusy();
                // The handler is removed before the extra pop, so the failing pop cannot add to
                // changes.
                experience.PropertyChanged -= record;
                // xUnit's Assert.Throws<Exception> requires exactly System.Exception, not a
                // derived type.
                Assert.Throws<Exception>(() => experience.PopBusy());
            });
            Assert.Equal(new[] { "busy", "idle" }, changes);
        }

        [Fact]
        public void HistoryGoesAndComesBackOverThePageSession()
        {
            UIHost.Run(() =>
            {
                var history = UIHost.Experience.History;
                var session = PageSession.Current;
                // This is the page count before navigating, taken as the baseline for the check
                // after going back.
                int pages = session.Pages.Count;
                history.Go("PageA");
                history.Go("PageB", new Dictionary<string, object> { { "Item", 7 } });
                Assert.EndsWith("#PageB", session.Pages.Last().Source);
                Assert.Equal(7, session.Pages.Last().UIProperties["Item"]);
                Assert.Same(UIHost.Experience, session.Pages.Last().UIProperties["Experience"]);

                bool confirmed = false;
                // With ConfirmBack available, Back is expected to return true and invoke it but
                // stay on PageB.
                history.ConfirmBack.Available = true;
                history.ConfirmBack.Invoked += (sender, e) => confirmed = true;
                Assert.True(history.Back());
                Assert.True(confirmed);
                Assert.EndsWith("#PageB", session.Pages.Last().Source);

                // UnconfirmedBack is expected to leave PageB and clear ConfirmBack.Available. That
                // leaves PageA on the stack, one page more than the baseline.
                Assert.True(history.UnconfirmedBack());
                Assert.False(history.ConfirmBack.Available);
                Assert.EndsWith("#PageA", session.Pages.Last().Source);
                Assert.Equal(pages + 1, session.Pages.Count);
            });
            // Waiting for not-busy lets the navigation settle before the next test uses the shared
            // experience.
            UIHost.WaitFor(() => !UIHost.IsBusy);
        }
    }

    public class PropertyKeyTests
    {
        private class Item : VirtualModelItem
        {
            public static readonly PropertyKey<int> CountKey = new PropertyKey<int>("Count", 3);
            /// <summary>
            /// The third argument false marks a key whose changes are not expected to notify.
            /// Setting "set" adds nothing to changes.
            /// </summary>
            public static readonly PropertyKey<string> QuietKey = new PropertyKey<string>("Quiet", null, false);
        }

        [Fact]
        public void StoresValuesAndFiresOnlyOnChange()
        {
            var item = new Item();
            var changes = new List<string>();
            item.PropertyChanged += (sender, property) => changes.Add(property);
            // Trace: reading the default 3 gives no event. Setting 5 notifies, and setting 5 again
            // does not. Setting 3 notifies once more. So the list is "Count", "Count".
            Assert.Equal(3, Item.CountKey[item]);
            Item.CountKey[item] = 5;
            Item.CountKey[item] = 5;
            Assert.Equal(5, Item.CountKey[item]);
            Item.CountKey[item] = 3;
            Item.CountKey[item] = 3;
            // Setting a key back to its default is expected to leave it Undefined in the store,
            // not holding 3.
            Assert.Equal(PropertyKey<int>.Undefined, ((IPropertyStore)item)[Item.CountKey]);
            Item.QuietKey[item] = "set";
            Assert.Equal("set", Item.QuietKey[item]);
            Assert.Equal(new[] { "Count", "Count" }, changes);
        }
    }

    public class ListDataSetTests
    {
        [Fact]
        public void OrderByKeepsItemsSortedAndRefusesPositionalChanges()
        {
            var list = new ListDataSet<string>(new[] { "pear", "apple" });
            var inserted = new List<string>();
            list.Inserted += (l, index, item) => inserted.Add(item + "@" + index);
            // Setting OrderBy re-sorts the existing items without Inserted events. Only the later
            // Adds report, at their sorted indexes 1 and 3.
            list.OrderBy = StringComparer.Ordinal;
            Assert.Equal(new[] { "apple", "pear" }, list.Cast<string>().ToArray());
            list.Add("banana");
            list.Add("zucchini");
            Assert.Equal(new[] { "apple", "banana", "pear", "zucchini" }, list.Cast<string>().ToArray());
            Assert.Equal(new[] { "banana@1", "zucchini@3" }, inserted);
            // Once the list is ordered, insert, move and index-set are expected to throw, since
            // they would break the order.
            Assert.Throws<Exception>(() => list.Insert(0, "fig"));
            Assert.Throws<Exception>(() => list.Move(0, 1));
            Assert.Throws<Exception>(() => list[0] = "fig");
            // RemoveIfPresent reports whether an item was removed, so a second call for "pear"
            // returns false.
            Assert.True(list.RemoveIfPresent("pear"));
            Assert.False(list.RemoveIfPresent("pear"));
            Assert.Equal("banana", list.Find(item => item.StartsWith("b")));
        }
    }
}
