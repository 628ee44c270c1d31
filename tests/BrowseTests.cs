/*
 * Tests browsing the SampleTube service and playing its videos through the MacroTube experience,
 * driven through UIHost. Every read or change of UI objects goes through UIHost.Run, and
 * UIHost.WaitFor polls until downloads or playback settle before anything is asserted. Both tests
 * open the service page with OpenService and end with History.UnconfirmedBack, which leaves that
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MacroTube.Model;
using MacroTube.View;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Microsoft.MediaCenter.UI;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, and these need that because they share
    /// UIHost's experience, its page session and the Media Center environment.
    /// </summary>
    [Collection("Experience")]
    public class BrowseTests
    {
        /// <summary>Opens a service from the services page, as its markup does.</summary>
        public static ServicePageContext OpenService(string name)
        {
            // Single throws unless exactly one service has this name. The page the call opens is
            // read back as the session's last page, and its context as the value that page holds
            // under its "Context" UI property.
            return UIHost.Run(() =>
            {
                VideoService service = UIHost.Experience.VideoServices.Cast<VideoService>().Single(item => item.Name == name);
                new ServicesPageContext().ShowServicePage(service);
                return (ServicePageContext)PageSession.Current.Pages.Last().UIProperties["Context"];
            });
        }

        public static string[] Titles(VideoList list)
        {
            // Copies the titles out by index inside UIHost.Run, so the caller gets a plain array
            // to assert on.
            return UIHost.Run(() => Enumerable.Range(0, list.Count).Select(i => list[i].Title).ToArray());
        }

        [Fact]
        public void ServiceListsFillPageByPageAndAreCachedPerCategory()
        {
            ServicePageContext page = OpenService("SampleTube");
            Assert.EndsWith("#ServicePage", UIHost.Run(() => PageSession.Current.Pages.Last().Source));
            Assert.Equal("music", UIHost.Run(() => ((VideoServiceCategory)page.CategoryChoice.Chosen).ID));
            Assert.Equal("published", UIHost.Run(() => ((VideoServiceSortOrder)page.SortOrderChoice.Chosen).ID));
            VideoList music = UIHost.Run(() => page.Videos);
            // The count is checked together with IsComplete and !IsDownloading, so the wait ends
            // only once the list has stopped growing.
            UIHost.WaitFor(() => music.IsComplete && !music.IsDownloading && music.Count == 15);
            string[] titles = Titles(music);
            Assert.Equal(15, titles.Length);
            Assert.Equal("Drums video 22", titles[0]);
            // A request from offset 11 in the web log shows the list was filled by more than one
            // request.
            Assert.Contains("offset=11", Sandbox.WebLog);

            UIHost.Run(() => page.CategoryChoice.ChosenIndex = 1);
            VideoList sports = UIHost.Run(() => page.Videos);
            // A new category gives a new list object.
            Assert.NotSame(music, sports);
            UIHost.WaitFor(() => sports.IsComplete && !sports.IsDownloading && sports.Count == 15);
            Assert.Equal(15, sports.Count);
            // A title found in both lists passes only if it ends in "0" or "5". Any other shared
            // title fails the check, so the two categories hold mostly different videos.
            Assert.DoesNotContain(Titles(sports), title => titles.Contains(title) && !title.EndsWith("0") && !title.EndsWith("5"));

            // Changing the sort order keeps the same list object, and going back to the first
            // category returns the very music list from before. Lists are therefore cached per
            // category, not per sort order.
            UIHost.Run(() => page.SortOrderChoice.ChosenIndex = 1);
            Assert.Same(sports, UIHost.Run(() => page.Videos));
            UIHost.Run(() => page.CategoryChoice.ChosenIndex = 0);
            Assert.Same(music, UIHost.Run(() => page.Videos));
            UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
        }

        [Fact]
        public void PlayingResolvesTheMediaAddressOrShowsTheUnavailableDialog()
        {
            ServicePageContext page = OpenService("SampleTube");
            VideoList music = UIHost.Run(() => page.Videos);
            UIHost.WaitFor(() => music.IsComplete && !music.IsDownloading && music.Count == 15);
            MediaCenterEnvironment environment = AddInHost.Current.MediaCenterEnvironment;
            Video playable = UIHost.Run(() => Enumerable.Range(0, music.Count).Select(i => music[i]).First(v => v.Title == "Tennis video 14"));
            Video removed = UIHost.Run(() => Enumerable.Range(0, music.Count).Select(i => music[i]).First(v => v.Title == "Tennis video 4"));

            // The environment is shared across tests, so counts are taken first and every check
            // compares against them.
            int played = environment.Played.Count;
            UIHost.Run(() => playable.Play());
            // Playback counts as started when a full-screen media experience exists and UIHost is
            // no longer busy.
            UIHost.WaitFor(() => environment.MediaExperience != null && environment.MediaExperience.IsFullScreen && !UIHost.IsBusy);
            // The last played entry must be a collection of exactly one item. Single throws
            // otherwise.
            MediaCollectionItem item = ((MediaCollection)environment.Played.Last()).Single();
            Assert.Equal(played + 1, environment.Played.Count);
            Assert.Equal("http://media.sampletube.example/st14.mp4", item.Media);
            Assert.Equal("Tennis video 14", item.FriendlyData["Title"]);
            Assert.Equal("A tennis clip, number 14.", item.FriendlyData["Description"]);

            int dialogs = environment.Dialogs.Count;
            // The removed video must raise a "Video Error" dialog and add nothing to Played. The
            // played count stays one above its starting value.
            UIHost.Run(() => removed.Play());
            UIHost.WaitFor(() => environment.Dialogs.Count > dialogs && !UIHost.IsBusy);
            Assert.Equal("Video Error", environment.Dialogs.Last().Caption);
            Assert.Equal(played + 1, environment.Played.Count);
            UIHost.Run(() => UIHost.Experience.History.UnconfirmedBack());
        }
    }
}
