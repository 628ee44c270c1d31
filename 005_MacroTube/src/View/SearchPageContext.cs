/*
 * Runs the search page for one service page: an editable query, a history of past terms kept in an
 * XML file, and a match list shown under the text. Any change to History or to SearchText's value
 * calls UpdateMatches. UpdateMatches filters History by prefix into HistoryMatches in place, then
 * may request web suggestions on a worker thread and append them on idle. Searching moves the term
 * to the front of History, saves it, forwards the term to the service page and navigates back.
 */
using System;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;

using System.IO;
using System.Xml;
using Dalrania;
using Dalrania.Collections;
using Dalrania.MediaCenter.UI;

namespace MacroTube.View
{
    public class SearchPageContext : MacroTubePageContext
    {
        #region Private Members
        private Command             _searchCommand;
        private Command             _cancelCommand;
        /// <summary>
        /// Holds the search terms, most recent first. Every change to this list fires one of the
        /// History_ handlers, and each handler rebuilds HistoryMatches.
        /// </summary>
        private ListDataSet<string> _history;
        /// <summary>
        /// Holds the displayed list: history entries that start with the typed text, followed by
        /// any web suggestions for that text.
        /// </summary>
        private ListDataSet<string> _historyMatches;
        private ServicePageContext  _servicePage;
        private EditableText        _searchText;
        #endregion

        #region Construction
        public SearchPageContext(ServicePageContext servicePage)
       	{
       		_cancelCommand = new Command(this, "Cancel", new EventHandler(CancelCommand_Invoked));
            _history = new ListDataSet<string>();
       		_historyMatches = new ListDataSet<string>();
       		_searchCommand = new Command(this, "Search", new EventHandler(SearchCommand_Invoked));
       		_searchText = new EditableText();

            _servicePage = servicePage;

            // The handlers are attached before LoadHistory runs, so each loaded term triggers
            // UpdateMatches. SearchText is empty at that point, so no suggestion request is made.
            _history.Cleared += History_Cleared;
            _history.Inserted += History_Inserted;
            _history.Removed += History_Removed;
            _history.Set += History_Set;

            _searchText.PropertyChanged += SearchText_PropertyChanged;
            _searchText.Value = "";

            Title = "search: " + servicePage.Service.Name.ToLower();

            LoadHistory();
        }
        #endregion

        #region Public Properties
        public Command CancelCommand
       	{
       		get { return _cancelCommand; }
       	}
        
        public ListDataSet<string> History
        {
            get { return _history; }
        }

        private string HistoryCacheFileName
        {
            // The file name is fixed, so search pages for every service share one history file.
            get { return Path.Combine(Experience.Settings.SharedDataPath, "SearchHistory.xml"); }
        }
        
        public ListDataSet<string> HistoryMatches
        {
        	get { return _historyMatches; }
        }
        
        public Command SearchCommand
       	{
       		get { return _searchCommand; }
       	}
        
        public EditableText SearchText
       	{
       		get { return _searchText; }
       	}
       	       	
        private ServicePageContext ServicePage
        {
            get { return _servicePage; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Replaces History with the terms from the cache file, in file order. If there is no file,
        /// History is left as it is.
        /// </summary>
        private void LoadHistory()
        {
            if (File.Exists(HistoryCacheFileName))
            {
                History.Clear();

                XmlDocument document = new XmlDocument();
                try
                {
                    document.Load(HistoryCacheFileName);
                }
                catch (XmlException error)
                {
                    // A damaged file leaves the history empty; the next search writes it anew.
                    Debug("*** ERROR LOADING SEARCH HISTORY ***", error);
                    return;
                }

                // Only direct children of the root that are named SearchTerm and carry a Value
                // attribute are read. The root's own name is not checked.
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    if (XmlNodeType.Element == node.NodeType && "SearchTerm" == node.Name)
                    {
                        XmlElement searchTerm = (XmlElement)node;

                        if (searchTerm.HasAttribute("Value"))
                        {
                            History.Add(searchTerm.GetAttribute("Value"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes History in its current order, using the layout that LoadHistory reads, and
        /// creates the data folder first if it is missing.
        /// </summary>
        private void SaveHistory()
        {
            XmlDocument document = new XmlDocument();

            XmlElement root = document.CreateElement("SearchHistory");

            document.AppendChild(root);

            foreach (string search in History)
            {
                XmlElement element = document.CreateElement("SearchTerm");

                element.SetAttribute("Value", search);

                root.AppendChild(element);
            }

            if (!Directory.Exists(Path.GetDirectoryName(HistoryCacheFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(HistoryCacheFileName));
            }

            document.Save(HistoryCacheFileName);
        }

        /// <summary>
        /// Rebuilds HistoryMatches in place instead of replacing the list. With History [cats, car,
        /// dog] and the text ca, matches is [cats, car], so dog is removed from HistoryMatches.
        /// </summary>
        private void UpdateMatches()
        {
            ListDataSet<string> matches;

            // Matching is by prefix and ignores case. Empty text matches the whole history.
            if (!String.IsNullOrEmpty(SearchText.Value))
            {
                matches = new ListDataSet<string>();

                foreach (string item in History)
                {
                    if (item.StartsWith(SearchText.Value, StringComparison.InvariantCultureIgnoreCase))
                        matches.Add(item);
                }
            }
            else
            {
                matches = new ListDataSet<string>(History);
            }

            // Suggestions appended earlier are not in matches, so this pass removes them too. The
            // index steps back because RemoveAt shifts the remaining items down.
            for (int index = 0; index < HistoryMatches.Count; index++)
            {
                if (!matches.Contains(HistoryMatches[index]))
                {
                    HistoryMatches.RemoveAt(index);
                    index--;
                }
            }

            for (int index = 0; index < matches.Count; index++)
            {
                // An item is inserted only where the current one differs. For example,
                // HistoryMatches [car] with matches [cats, car] gets cats inserted at 0, and then
                // car already lines up at 1.
                if (HistoryMatches.Count <= index || HistoryMatches[index] != matches[index])
                    HistoryMatches.Insert(index, matches[index]);
            }

            UpdateSuggestions(SearchText.Value);
        }

        /// <summary>
        /// Does nothing for empty text or when the setting is off. The reply is applied through
        /// ExecuteOnIdle, so it can arrive after the user has typed more.
        /// </summary>
        private void UpdateSuggestions(string text)
        {
            if (!String.IsNullOrEmpty(text))
            {
                if (Experience.Settings.UseGoogleSearchSuggestions)
                {
                    Debug("--- GETTING SUGGESTIONS ---");
                    
                    Dalrania.MediaCenter.UI.Experience.ExecuteOnWorkerThread(delegate
                    {
                        XmlDocument document = new XmlDocument();

                        try
                        {
                            XmlReaderSettings settings = new XmlReaderSettings();
                            // A response that carries a DTD makes the reader throw instead of
                            // processing it, and the outer catch logs the error.
                            settings.ProhibitDtd = true;

                            using (XmlReader reader = XmlReader.Create(String.Format("http://google.com/complete/search?q={0}&xml=true", Uri.EscapeDataString(text)), settings))
                            {
                                document.Load(reader);
                            }

                            Experience.ExecuteOnIdle(delegate
                            {
                                try
                                {
                                    // Results are dropped if the text has changed since the
                                    // request was made.
                                    if (SearchText.Value == text)
                                    {
                                        foreach (XmlNode node in document.DocumentElement.ChildNodes)
                                        {
                                            if (XmlNodeType.Element == node.NodeType && "CompleteSuggestion" == node.Name)
                                            {
                                                // The indexer returns the first child named
                                                // suggestion, or null. On null, HasAttribute throws,
                                                // and the catch below ends this pass.
                                                XmlElement element = node["suggestion"];

                                                if (element.HasAttribute("data"))
                                                {
                                                    // A suggestion that equals a shown history entry
                                                    // appears only once.
                                                    if (!HistoryMatches.Contains(element.GetAttribute("data")))
                                                        HistoryMatches.Add(element.GetAttribute("data"));
                                                }
                                            }
                                        }

                                        Debug("--- GOT SUGGESTIONS: {0} ---", text);
                                    }
                                    else
                                    {
                                        Debug("--- DISCARDED SUGGESTIONS: {0} ---", text);
                                    }

                                }
                                catch (Exception error)
                                {
                                    Debug("*** ERROR UPDATING SUGGESTIONS ***", error);
                                }
                            });
                        }
                        catch (Exception error)
                        {
                            Debug("*** ERROR GETTING SUGGESTIONS ***", error);
                        }
                    });
                }
            }
        }
        #endregion

        #region Event Handlers
        private void CancelCommand_Invoked(object sender, EventArgs e)
        {
            Experience.History.Back();
        }

        private void History_Cleared(NotifyingList<string> list)
        {
            UpdateMatches();
        }

        private void History_Inserted(NotifyingList<string> list, int index, string item)
        {
            UpdateMatches();
        }

        private void History_Removed(NotifyingList<string> list, int index, string item)
        {
            UpdateMatches();
        }

        private void History_Set(NotifyingList<string> list, int index, string oldValue, string newValue)
        {
            UpdateMatches();
        }

        void SearchText_PropertyChanged(IPropertyObject sender, string property)
        {
            switch (property)
            {
                case "Value":
                    UpdateMatches();
                    break;
            }
        }
        
        private void SearchCommand_Invoked(object sender, EventArgs e)
        {
            if (History.Contains(SearchText.Value))  // Move this to the beginning of history queue
            {
                History.Remove(SearchText.Value);
            }

            // Remove and Insert each fire a History handler, so HistoryMatches is rebuilt twice. A
            // repeated term ends up once, at index 0. An empty text is stored like any other term.
            History.Insert(0, SearchText.Value);

            // The history is saved before the search runs, so a search that throws still leaves
            // the history saved.
            SaveHistory();

            ServicePage.Search(SearchText.Value);

            Experience.History.Back();
        }
        #endregion
    }
}
