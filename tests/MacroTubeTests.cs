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

                VideoService service = model.VideoServices.Cast<VideoService>().Single(item => item.ID == "definitiontest");
                Assert.Equal("Sample Tube", service.Name);
                Assert.Equal("Videos for tests", service.Description);
                Assert.Equal(new Version(1, 2, 0, 0), service.Version);
                Assert.Equal(new[] { "recent:Most Recent", "music:Music" }, service.Categories.Cast<VideoServiceCategory>().Select(c => c.ID + ":" + c.Description).ToArray());
                Assert.Equal(new[] { "date", "relevance" }, service.SortOrders.Cast<VideoServiceSortOrder>().Select(s => s.ID).ToArray());
                Assert.Equal("date", service.DefaultSortOrder.ID);
                model.UninstallVideoService(Path.Combine(folder, "definitiontest.xml"));
            });
        }
    }
}
