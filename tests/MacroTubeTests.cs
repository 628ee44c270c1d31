/*
 * Installs test video service definitions into the shared model and checks what a definition
 * yields: its name, description, version, categories and sort orders, and a paged video list. The
 * paged test points a definition's default category at local page files, so that pages can be
 * added while the list is being read.
 */
using System;
using System.IO;
using System.Linq;
using MacroTube.Model;
using Xunit;

namespace Dalrania.Tests
{
    [Collection("Experience")]
    public class ProviderDefinitionTests
    {
        /// <summary>
        /// A definition with two categories, a default sort order, a search sort order and one XSL
        /// transform named "feed".
        /// </summary>
        private const string Definition = @"<VideoService Name='Sample Tube' Description='Videos for tests' Version='1.2.0.0'>
  <Categories>
    <Category ID='recent' Name='Most Recent' />
    <Category ID='music' Name='Music' />
  </Categories>
  <SortOrders>
    <SortOrder ID='date' Name='Newest' IsDefaultSortOrder='true' />
    <SortOrder ID='relevance' Name='Relevance' IsSearchSortOrder='true' />
  </SortOrders>
  <Transforms>
    <Transform Name='feed'><xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><items/></xsl:template></xsl:stylesheet></Transform>
  </Transforms>
</VideoService>";

        [Fact]
        public void LoadsADefinitionAsTheFileGivesIt()
        {
            UIHost.Run(() =>
            {
                string folder = Sandbox.NewFolder();
                File.WriteAllText(Path.Combine(folder, "definitiontest.xml"), Definition);
                MacroTubeModel model = MacroTubeModel.Current;
                model.InstallVideoService(Path.Combine(folder, "definitiontest.xml"));

                // The installed service's ID is the definition's file name without ".xml".
                VideoService service = model.VideoServices.Cast<VideoService>().Single(item => item.ID == "definitiontest");
                Assert.Equal("Sample Tube", service.Name);
                Assert.Equal("Videos for tests", service.Description);
                Assert.Equal(new Version(1, 2, 0, 0), service.Version);
                // Each category's Description is taken from its Name attribute.
                Assert.Equal(new[] { "recent:Most Recent", "music:Music" }, service.Categories.Cast<VideoServiceCategory>().Select(c => c.ID + ":" + c.Description).ToArray());
                Assert.Equal(new[] { "date", "relevance" }, service.SortOrders.Cast<VideoServiceSortOrder>().Select(s => s.ID).ToArray());
                // DefaultSortOrder is the entry with IsDefaultSortOrder='true'.
                Assert.Equal("date", service.DefaultSortOrder.ID);
                model.UninstallVideoService(Path.Combine(folder, "definitiontest.xml"));
            });
        }

        private static string Item(string title, string url)
        {
            // An empty url gives an item with an empty video url, which the list is expected to
            // skip.
            return string.Format("<item date='2026-01-02' duration='60' rating='4' title='{0}'><description>d</description><videos><video url='{1}'/></videos></item>", title, url);
        }

        [Fact]
        public void ListsSkipItemsWithoutAVideoAndGoOnAfterAFailedPage()
        {
            string folder = Sandbox.NewFolder();
            // Points the default category at page{Page}.xml in the folder, and changes the
            // transform to copy the items through.
            File.WriteAllText(Path.Combine(folder, "pagedtest.xml"), Definition.Replace("<VideoService ", "<VideoService DefaultCategoryUrl='" + folder + "/page{Page}.xml' DefaultCategoryTransform='feed' ")
                .Replace("<items/>", "<xsl:copy-of select='items'/>"));
            // Only page1 exists, holding one item without a video and two with one.
            File.WriteAllText(Path.Combine(folder, "page1.xml"), "<items>" + Item("no video", "") + Item("first", "http://a/1") + Item("second", "http://a/2") + "</items>");
            MacroTubeModel model = MacroTubeModel.Current;
            VideoList list = UIHost.Run(() =>
            {
                model.InstallVideoService(Path.Combine(folder, "pagedtest.xml"));
                VideoService service = model.VideoServices.Cast<VideoService>().Single(item => item.ID == "pagedtest");
                VideoList videos = service.GetVideoList((VideoServiceCategory)service.Categories[0], service.DefaultSortOrder);
                // Setting InterestIndex starts the download of the first page.
                videos.InterestIndex = 0;
                return videos;
            });
            UIHost.WaitFor(() => list.Count == 2 && !list.IsDownloading);
            // The item with no video is dropped. The list is not complete, because page2 does not
            // exist yet.
            Assert.False(list.IsComplete);
            Assert.Equal(new[] { "first", "second" }, BrowseTests.Titles(list));

            File.WriteAllText(Path.Combine(folder, "page2.xml"), "<items>" + Item("third", "http://a/3") + "</items>");
            // Showing interest in the last loaded item fetches the next page, which now exists and
            // appends "third".
            UIHost.Run(() => list.InterestIndex = 1);
            UIHost.WaitFor(() => list.Count == 3 && !list.IsDownloading);
            Assert.Equal("third", BrowseTests.Titles(list)[2]);
            UIHost.Run(() => model.UninstallVideoService(Path.Combine(folder, "pagedtest.xml")));
        }
    }
}
