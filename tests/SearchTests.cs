/*
 * Drives MacroTube's search page through its contexts, as its markup would, and checks the
 * results, the search categories and the SearchHistory.xml file that searches leave behind.
 * OpenSearch shows the search page from a service page and takes its SearchPageContext from the
 * newest page in the session. Search fills in the text and invokes the search command.
 * SearchCategories lists the IDs of the service's search categories. Every touch of model or view
 * objects goes through UIHost.Run or UIHost.WaitFor, and both tests end by going back from the
 * service page they opened.
 */
using System.IO;
using System.Linq;
using MacroTube.Model;
using MacroTube.View;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class SearchTests
    {
        /// <summary>Opens the search page of a service page, as its markup does.</summary>
        private static SearchPageContext OpenSearch(ServicePageContext servicePage)
        {
            return UIHost.Run(() =>
            {
                servicePage.ShowSearchPage();
                // The page just shown is last in the session's page list, and its Context UI
                // property holds the page's context object.
                return (SearchPageContext)PageSession.Current.Pages.Last().UIProperties["Context"];
            });
        }

        private static void Search(ServicePageContext servicePage, string text)
        {
            SearchPageContext search = OpenSearch(servicePage);
            UIHost.Run(() => { search.SearchText.Value = text; search.SearchCommand.Invoke(); });
        }

        private static string[] SearchCategories(ServicePageContext page)
        {
            // Only categories flagged IsSearch are listed. Their IDs are compared with search
            // texts below, for example "guitar".
            return UIHost.Run(() => page.Service.Categories.Cast<VideoServiceCategory>().Where(c => c.IsSearch).Select(c => c.ID).ToArray());
        }

        [Fact]
        public void SearchShowsMatchingResultsInANewCategoryAndRemembersIt()
        {
            ServicePageContext page = BrowseTests.OpenService("OtherTube");
            Search(page, "baking");
            // After a search the session is back on the service page, whose source ends in
            // #ServicePage.
            Assert.EndsWith("#ServicePage", UIHost.Run(() => PageSession.Current.Pages.Last().Source));
            VideoServiceCategory category = UIHost.Run(() => (VideoServiceCategory)page.CategoryChoice.Chosen);
            Assert.True(category.IsSearch);
            Assert.Equal("search: baking", category.Description);
            Assert.True(UIHost.Run(() => ((VideoServiceSortOrder)page.SortOrderChoice.Chosen).IsSearchSortOrder));
            VideoList results = UIHost.Run(() => page.Videos);
            // A page's videos are added on idle after the page is read, so the count is awaited too.
            UIHost.WaitFor(() => results.IsComplete && !results.IsDownloading && results.Count == 3);
            string[] titles = BrowseTests.Titles(results);
            Assert.Equal(3, titles.Length);
            Assert.All(titles, title => Assert.StartsWith("Baking", title));
            // The search text is also stored, as a Value attribute, in the shared history file.
            Assert.Contains("Value=\"baking\"", File.ReadAllText(Path.Combine(UIHost.SharedData, "SearchHistory.xml")));

            // Searching the service directly, with no page, must give the same three titles in the
            // same order. The direct list gets InterestIndex 0 before the wait.
            VideoList direct = UIHost.Run(() => page.Service.Search("baking"));
            UIHost.Run(() => direct.InterestIndex = 0);
            UIHost.WaitFor(() => direct.IsComplete && !direct.IsDownloading && direct.Count == 3);
            Assert.Equal(titles, BrowseTests.Titles(direct));
            // Leaves the service page, so the next test in the collection starts from the same
            // place.
            UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
        }

        [Fact]
        public void SearchPageRulesForHistorySuggestionsRepeatsAndLimits()
        {
            MacroTubeSettings settings = UIHost.Experience.Settings;
            ServicePageContext page = BrowseTests.OpenService("SampleTube");
            Search(page, "guitar");

            SearchPageContext search = OpenSearch(page);
            // Typing "GUI" still matches the earlier "guitar", so matching ignores case. With
            // UseGoogleSearchSuggestions on, three entries are expected; with it off below, only
            // the past search is left.
            UIHost.Run(() => search.SearchText.Value = "GUI");
            UIHost.WaitFor(() => search.HistoryMatches.Count == 3);
            Assert.Equal(new[] { "guitar", "guitar lessons", "guitar solo" }, UIHost.Run(() => search.HistoryMatches.Cast<string>().ToArray()));
            string history = File.ReadAllText(Path.Combine(UIHost.SharedData, "SearchHistory.xml"));
            // Cancelling with new text leaves the history file exactly as it was and returns to
            // the service page.
            UIHost.Run(() => { search.SearchText.Value = "zzz"; search.CancelCommand.Invoke(); });
            Assert.Equal(history, File.ReadAllText(Path.Combine(UIHost.SharedData, "SearchHistory.xml")));
            Assert.EndsWith("#ServicePage", UIHost.Run(() => PageSession.Current.Pages.Last().Source));

            UIHost.Run(() => settings.UseGoogleSearchSuggestions = false);
            search = OpenSearch(page);
            UIHost.Run(() => search.SearchText.Value = "gui");
            // There is nothing to wait for when the list should stay at one entry, so a fixed
            // pause gives any late matches time to appear.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(new[] { "guitar" }, UIHost.Run(() => search.HistoryMatches.Cast<string>().ToArray()));
            // An empty search adds no category, so guitar is still the only one.
            UIHost.Run(() => { search.SearchText.Value = ""; search.SearchCommand.Invoke(); });
            Assert.Equal(new[] { "guitar" }, SearchCategories(page));

            // With two recent searches kept, the search categories hold the most recent two in
            // order. guitar, then piano gives [guitar, piano]. Searching guitar again moves it to
            // the end as the same object, giving [piano, guitar]. drums then pushes out the
            // oldest, giving [guitar, drums].
            UIHost.Run(() => settings.NumberOfRecentSearchesToDisplay = 2);
            Search(page, "piano");
            VideoServiceCategory guitar = UIHost.Run(() => page.Service.Categories.Cast<VideoServiceCategory>().Single(c => c.ID == "guitar"));
            Search(page, "guitar");
            Assert.Equal(new[] { "piano", "guitar" }, SearchCategories(page));
            Assert.Same(guitar, UIHost.Run(() => page.CategoryChoice.Chosen));
            Search(page, "drums");
            Assert.Equal(new[] { "guitar", "drums" }, SearchCategories(page));

            // A damaged history file is read as an empty history, and the next search writes it anew.
            string historyFile = Path.Combine(UIHost.SharedData, "SearchHistory.xml");
            File.WriteAllText(historyFile, "<SearchHistory><SearchTerm Value=");
            search = OpenSearch(page);
            Assert.Empty(UIHost.Run(() => search.History.Cast<string>().ToArray()));
            UIHost.Run(() => { search.SearchText.Value = "piano"; search.SearchCommand.Invoke(); });
            Assert.Contains("Value=\"piano\"", File.ReadAllText(historyFile));
            // Sets back the settings this test changed, since Settings is shared with the other
            // tests in the collection.
            UIHost.Run(() => { settings.UseGoogleSearchSuggestions = true; settings.NumberOfRecentSearchesToDisplay = 3; });
            UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
        }
    }
}
