/*
 * Builds the manage-providers list by merging a remote provider catalogue with the installed video
 * services. Construction sets a name sort and starts a refresh. A worker thread calls the SOAP
 * service's GetProviderList, and the application thread then updates, removes, adds and sorts
 * AvailableProviders, matching IDs without regard to case. Install and uninstall pass a provider's
 * UpdateUrl to the model on idle, with a busy push and pop around each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.MediaCenter.UI;
using Dalrania.MediaCenter.UI;

using MacroTube.Model;

namespace MacroTube.View
{
    public class ManageProvidersPageContext : MacroTubePageContext
    {
        #region Private Members
        private ListDataSet<VideoServiceReference> _availableProviders = new ListDataSet<VideoServiceReference>();
        #endregion

        #region Construction
        public ManageProvidersPageContext()
        {
            Title = "#ManageProviders_Background_Title";

            // Comparer.Default compares the names with the current culture and puts a null Name
            // before any other; the order only takes effect when the refresh calls Sort with it.
            _availableProviders.OrderBy = new SortOrder<VideoServiceReference>("name",
                delegate(VideoServiceReference a, VideoServiceReference b)
                {
                    return Comparer.Default.Compare(a.Name, b.Name);
                });

            UpdateAvailableProviders();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Always false. The value is not what matters: FirePropertyChanged with this name at the
        /// end of a refresh is what signals the markup that the list was rebuilt.
        /// </summary>
        [MarkupVisible()]
        private bool ProvidersUpdated
        {
            get { return false; }
        }

        public ListDataSet<VideoServiceReference> AvailableProviders
        {
            get { return _availableProviders; }
        }
        #endregion

        #region Public Methods
        public void InstallProvider(VideoServiceReference provider)
        {
            // Busy is pushed before the idle callback and popped inside it, so the indicator
            // covers the whole install, even one that throws.
            Experience.PushBusy();

            Experience.ExecuteOnIdle(delegate
            {
                try
                {
                    // The model receives the provider's UpdateUrl, as a string, to identify the
                    // service; uninstall passes the same value.
                    Experience.Model.InstallVideoService(provider.UpdateUrl.ToString());
                }
                finally
                {
                    Experience.PopBusy();
                }
            });
        }

        public void UninstallProvider(VideoServiceReference provider)
        {
            // Same busy pairing as InstallProvider.
            Experience.PushBusy();

            Experience.ExecuteOnIdle(delegate
            {
                try
                {
                    Experience.Model.UninstallVideoService(provider.UpdateUrl.ToString());
                }
                finally
                {
                    Experience.PopBusy();
                }
            });
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The busy push here is balanced by the pop in the finally, which is posted to the
        /// application thread whether the fetch succeeds, returns null or throws.
        /// </summary>
        private void UpdateAvailableProviders()
        {
            Experience.PushBusy();

            // Don't block the main thread just to download a lousy XML file
            Dalrania.MediaCenter.UI.Experience.ExecuteOnWorkerThread(delegate
            {
                try
                {
                    MacroTubeWebService.MacroTubeService macroTubeService = new MacroTubeWebService.MacroTubeService();
                    // This synchronous SOAP call blocks only the worker thread, and an exception
                    // from it skips the whole merge.
                    MacroTubeWebService.Provider[] providerList = macroTubeService.GetProviderList();

                    // A null reply leaves the current list untouched.
                    if (null != providerList)
                    {
                        List<MacroTubeWebService.Provider> providers = new List<MacroTubeWebService.Provider>(providerList);

                        Dalrania.MediaCenter.UI.Experience.ExecuteOnApplicationThread(delegate
                        {
                            // Update current providers
                            for (int index = 0; index < AvailableProviders.Count; index++)
                            {
                                // IDs match ignoring case, so a local abc and a remote ABC count
                                // as one provider.
                                MacroTubeWebService.Provider remoteProvider = providers.Find(
                                    delegate(MacroTubeWebService.Provider item)
                                    {
                                        // Remote provider exists
                                        return (String.Compare(item.ID, AvailableProviders[index].ID, StringComparison.InvariantCultureIgnoreCase) == 0);
                                    });

                                if (null != remoteProvider)
                                {
                                    AvailableProviders[index].Update(remoteProvider);
                                }
                                else
                                {
                                    // Remote provider not found
                                    AvailableProviders.RemoveAt(index);
                                    // RemoveAt shifts later items down, so stepping back keeps the
                                    // next item from being skipped. With [A, B, C] and B missing
                                    // at index 1, index returns to 0, the loop raises it to 1, and
                                    // C is checked there.
                                    index--;
                                }
                            }

                            // Add new providers
                            foreach (MacroTubeWebService.Provider provider in providers)
                            {
                                VideoServiceReference existingProvider = AvailableProviders.Find(
                                    delegate(VideoServiceReference item)
                                    {
                                        return (String.Compare(item.ID, provider.ID, StringComparison.InvariantCultureIgnoreCase) == 0);
                                    });

                                if (null == existingProvider)
                                {
                                    try
                                    {
                                        // Each new provider is wrapped separately, so one that
                                        // fails to convert is logged and the rest are still added.
                                        AvailableProviders.Add(new VideoServiceReference(provider));
                                    }
                                    catch (Exception error)
                                    {
                                        Debug(String.Format("*** ERROR CREATING PROVIDER: {0} ***", provider), error);
                                    }
                                }
                            }

                            // Add installed services
                            foreach (VideoServiceReference provider in Experience.Model.VideoServices)
                            {
                                // Installed services absent from the catalogue are added back
                                // after the removal pass, so they stay listed. Where an ID appears
                                // in both, the catalogue entry is kept.
                                if (null == AvailableProviders.Find(
                                    delegate(VideoServiceReference item)
                                    {
                                        return (String.Compare(item.ID, provider.ID, StringComparison.InvariantCultureIgnoreCase) == 0);
                                    }))
                                {
                                    AvailableProviders.Add(provider);
                                }
                            }

                            // Items added above land at the end, so this sort sets the final
                            // order.
                            AvailableProviders.Sort(AvailableProviders.OrderBy);

                            FirePropertyChanged("ProvidersUpdated");
                        });
                    }
                }
                finally
                {
                    Dalrania.MediaCenter.UI.Experience.ExecuteOnApplicationThread(delegate { Experience.PopBusy(); });
                }
            });
        }
        #endregion
    }
}
