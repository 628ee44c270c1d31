// Stand-in for Media Center's application thread and page session (Microsoft.MediaCenter.UI).
// One thread runs deferred calls in order after their delay and raises Idle when nothing else is
// due. The page session keeps the pages shown; markup is not rendered, but the few things the
// experience's markup does for C# are done here (see HistoryOrientedPageSession.LoadPage).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Microsoft.MediaCenter.UI
{
    public static class Application
    {
        private class Deferred
        {
            public DateTime Due;
            public long Order;
            public DeferredHandler Method;
        }

        private static readonly object _lock = new object();
        private static readonly List<Deferred> _queue = new List<Deferred>();
        private static long _order;
        private static Thread _thread;
        private static bool _exit;
        private static DateTime _exitTime;

        public static bool IsApplicationThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        public static event EventHandler Idle;

        public static void DeferredInvoke(DeferredHandler method, TimeSpan delay)
        {
            DeferredInvoke(method, null, delay);
        }

        public static void DeferredInvoke(DeferredHandler method, object args, TimeSpan delay)
        {
            lock (_lock)
            {
                Deferred item = new Deferred { Due = DateTime.UtcNow + delay, Order = _order++, Method = delegate { method(args); } };
                int index = _queue.FindIndex(other => other.Due > item.Due);
                _queue.Insert(index < 0 ? _queue.Count : index, item);
                Monitor.PulseAll(_lock);
            }
        }

        public static McmlLoadResult LoadMcml(string uri)
        {
            return new McmlLoadResult(uri);
        }

        /// <summary>
        /// Host side: makes the calling thread the application thread and runs it until Exit.
        /// </summary>
        public static void Run()
        {
            _thread = Thread.CurrentThread;
            while (true)
            {
                Deferred due = null;
                bool idle = false;
                lock (_lock)
                {
                    if (_queue.Count > 0 && _queue[0].Due <= (_exit ? _exitTime : DateTime.UtcNow))
                    {
                        due = _queue[0];
                        _queue.RemoveAt(0);
                    }
                    else if (Idle != null)
                        idle = true;
                    else if (_exit)
                        break;
                    else
                    {
                        TimeSpan wait = _queue.Count > 0 ? _queue[0].Due - DateTime.UtcNow : TimeSpan.FromMilliseconds(100);
                        Monitor.Wait(_lock, wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                    }
                }
                if (due != null)
                    due.Method(null);
                else if (idle)
                {
                    EventHandler handler = Idle;
                    if (handler != null) handler(null, EventArgs.Empty);
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Host side: ends Run once the calls already due have run and nothing is subscribed to
        /// Idle, as the add-in goes on running until Media Center unloads it.
        /// </summary>
        public static void Exit()
        {
            lock (_lock)
            {
                _exit = true;
                _exitTime = DateTime.UtcNow;
                Monitor.PulseAll(_lock);
            }
        }
    }

    public class PageSession
    {
        /// <summary>A page as the session showed it.</summary>
        public class ShownPage
        {
            public object Target;
            public string Source;
            public IDictionary<string, object> SourceData;
            public IDictionary<string, object> UIProperties;
        }

        private readonly List<ShownPage> _pages = new List<ShownPage>();

        public PageSession()
        {
            Current = this;
        }

        public static PageSession Current { get; private set; }

        /// <summary>The page loaded into the window itself (no target): the experience's frame.</summary>
        public ShownPage RootPage { get; private set; }
        /// <summary>The pages shown inside the frame, oldest first; the last one is on screen.</summary>
        public IList<ShownPage> Pages { get { return _pages; } }
        public bool IsClosed { get; private set; }

        public void GoToPage(string source)
        {
            GoToPage(source, null, null);
        }

        public void GoToPage(string source, IDictionary<string, object> uiProperties)
        {
            GoToPage(source, null, uiProperties);
        }

        public virtual void GoToPage(string source, IDictionary<string, object> sourceData, IDictionary<string, object> uiProperties)
        {
            LoadPage(null, source, sourceData, uiProperties, true);
        }

        /// <summary>
        /// Shows the page: without a target it fills the window; inside a target a forward
        /// navigation adds it to the history, any other replaces the page on screen.
        /// </summary>
        protected virtual void LoadPage(object target, string source, IDictionary<string, object> sourceData, IDictionary<string, object> uiProperties, bool navigateForward)
        {
            ShownPage page = new ShownPage { Target = target, Source = source, SourceData = sourceData, UIProperties = uiProperties };
            lock (_pages)
            {
                if (target == null) RootPage = page;
                else if (!navigateForward && _pages.Count > 0) _pages[_pages.Count - 1] = page;
                else _pages.Add(page);
            }
            Console.WriteLine("PAGE: " + source);
            OnPageShown(page);
        }

        /// <summary>
        /// What the experience's markup does once a page is up: the root page binds the
        /// experience's Input (whose FullyEnabled turns true when the window is up) and Root; the
        /// close page calls HACK_CloseApplication; every page clears the busy mark its load set.
        /// </summary>
        private void OnPageShown(ShownPage page)
        {
            object experience;
            if (page.UIProperties == null || !page.UIProperties.TryGetValue("Experience", out experience) || experience == null)
                return;
            string name = page.Source == null ? "" : page.Source.Substring(page.Source.IndexOf('#') + 1);
            if (name == "Experience")
            {
                MarkupInput input = new MarkupInput();
                SetMarkupVisible(experience, "Input", input);
                SetMarkupVisible(experience, "Root", new MarkupInput());
                Application.DeferredInvoke(delegate { input.FullyEnabled = true; }, TimeSpan.Zero);
            }
            Application.DeferredInvoke(delegate { experience.GetType().GetMethod("PopBusy").Invoke(experience, null); }, TimeSpan.Zero);
            if (name == "Page.HACK_CloseApplication")
                Application.DeferredInvoke(delegate { experience.GetType().GetMethod("HACK_CloseApplication", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(experience, null); }, TimeSpan.Zero);
        }

        private static void SetMarkupVisible(object target, string property, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                PropertyInfo info = type.GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.GetSetMethod(true).Invoke(target, new object[] { value });
                    return;
                }
            }
        }

        public void Close()
        {
            IsClosed = true;
            Console.WriteLine("CLOSED");
            Application.Exit();
        }

        /// <summary>The object markup hands the experience as its input.</summary>
        private class MarkupInput : ModelItem
        {
            private bool _fullyEnabled;
            public bool FullyEnabled
            {
                get { return _fullyEnabled; }
                set { _fullyEnabled = value; FirePropertyChanged("FullyEnabled"); }
            }
        }
    }

    public class HistoryOrientedPageSession : PageSession
    {
        /// <summary>Shows the page before the one on screen; false when there is none.</summary>
        public bool BackPage()
        {
            ShownPage previous;
            lock (Pages)
            {
                if (Pages.Count < 2) return false;
                Pages.RemoveAt(Pages.Count - 1);
                previous = Pages[Pages.Count - 1];
            }
            LoadPage(previous.Target, previous.Source, previous.SourceData, previous.UIProperties, false);
            return true;
        }
    }
}
