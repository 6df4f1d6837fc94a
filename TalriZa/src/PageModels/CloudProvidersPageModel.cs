/*
 * Lets the user pick which cloud provider the app uses, or none. Init fills Providers with a
 * "None" entry followed by every provider from the cloud service, and ticks the one whose type
 * name matches the saved setting. Choosing another item moves the tick and runs
 * AuthenticateCloudProvider, which pauses that provider's check and sync, authenticates and leaves
 * the page. Closed writes the choice back to settings. While authentication runs, selection and
 * back navigation are turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using TalriZa.Services;
using TalriZa.Model;
using TalriZa.Helpers;
using Galtadex.Mobile;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.GoogleMaps;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class CloudProvidersPageModel: FreshBasePageModel<CloudProvidersPageModelParameter>
    {
        /// <summary>
        /// One row in the list; an item with a null CloudProvider is the "None" entry.
        /// </summary>
        public class CloudProviderItem: INotifyPropertyChanged
        {
            private bool _checked;

            /// <summary>
            /// Gets or sets the value of the property that the provider is selected or not.
            /// </summary>
            public bool Checked
            {
                get
                {
                    return this._checked;
                }

                set
                {
                    if (this._checked != value)
                    {
                        this._checked = value;
                        this.OnPropertyChanged("Checked");
                    }
                }
            }

            private ICloudProvider _cloudProvider;

            /// <summary>
            /// Gets or sets the cloud provider.
            /// </summary>
            /// <value>The cloud provider.</value>
            public ICloudProvider CloudProvider
            {
                get
                {
                    return this._cloudProvider;
                }

                set
                {
                    if (!Equals(_cloudProvider, value))
                    {
                        this._cloudProvider = value;
                        this.OnPropertyChanged("CloudProvider");
                    }
                }
            }

            private string _name;

            /// <summary>
            /// Gets or sets the display name of the provider.
            /// </summary>
            /// <value>The name.</value>
            public string Name
            {
                get
                {
                    return this._name;
                }

                set
                {
                    if (!string.Equals(this._name, value))
                    {
                        this._name = value;
                        this.OnPropertyChanged("Name");
                    }
                }
            }

            /// <summary>
            /// Marked NonSerialized so subscribed handlers are not serialized together with the
            /// item.
            /// </summary>
            [NonSerialized]
            private PropertyChangedEventHandler _propertyChanged;

            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                // Lock-free subscribe: it combines the handler with the delegate it read, and
                // CompareExchange stores the result only if the field still holds that delegate.
                // Otherwise it retries with the newer value, so a concurrent subscribe is never
                // lost.
                add
                {
                    var current = this._propertyChanged;
                    PropertyChangedEventHandler previous;
                    do
                    {
                        previous = current;
                        var combined = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                        current = System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, combined, previous);
                    }
                    while (current != previous);
                }

                // Same compare-and-retry loop as add, using Delegate.Remove.
                remove
                {
                    var current = this._propertyChanged;
                    PropertyChangedEventHandler previous;
                    do
                    {
                        previous = current;
                        var reduced = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                        current = System.Threading.Interlocked.CompareExchange(ref this._propertyChanged, reduced, previous);
                    }
                    while (current != previous);
                }
            }

            /// <summary>
            /// Raises the PropertyChanged event.
            /// </summary>
            /// <param name="propertyName">Name of the property that was changed.</param>
            public virtual void OnPropertyChanged(string propertyName)
            {
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                var handler = this._propertyChanged;
                bool noHandler = handler == null;

                if (!noHandler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        public CloudProvidersPageModel(ISettingsService settingsService, ICloudService cloudService)
        {
            this._settingsService = settingsService;
            this._cloudService = cloudService;
        }

        public IRelayCommand<CloudProviderItem> AuthenticateCloudProvider
        {
            get
            {
                return AddAsyncCommand<CloudProviderItem>(async (providerItem) =>
                {
                    // The "None" entry needs no authentication and only leaves the page.
                    if (providerItem.CloudProvider != null)
                    {
                        bool authenticated = false;

                        // Selection, the provider's check and sync, and back navigation are all
                        // turned off before the wait, so nothing else can change the state while
                        // authentication runs.
                        this.CanSelectProvider = false;
                        providerItem.CloudProvider.EnabledForCheckAndSync = false;
                        this.CoreMethods.CanBack = false;

                        // Polls on a worker thread about every millisecond until the provider is
                        // neither syncing nor checking, so authentication does not overlap a run
                        // already in progress.
                        await Task.Run(() =>
                        {
                            while (providerItem.CloudProvider.Syncing || providerItem.CloudProvider.Checking)
                            {
                                System.Threading.Thread.Sleep(1);
                            }

                        });

                        try
                        {
                            await providerItem.CloudProvider.Authenticate(true);
                            authenticated = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log(ex.ToString());
                            this.CoreMethods.CanBack = true;
                            await this.CoreMethods.DisplayAlert(AppResources.Authentication, AppResources.AuthenticationFailed, AppResources.OK);
                            this.SelectedItem = this.Providers.FirstOrDefault(x => x.CloudProvider == null);
                            this.CanSelectProvider = true;
                        }

                        // The page is left before check and sync are enabled again for the newly
                        // authenticated provider.
                        if (authenticated)
                        {
                            await this.CoreMethods.PopPageModel(false);
                            providerItem.CloudProvider.EnabledForCheckAndSync = true;
                        }
                    }
                    else
                    {
                        await this.CoreMethods.PopPageModel(false);
                    }
                }, (providerItem)=>IsProcessingInput);
            }
        }

        /// <summary>
        /// Bound to the view to allow or block choosing a provider. It is false while
        /// authentication runs, and the back-button handler uses it too.
        /// </summary>
        private bool _canSelectProvider = true;

        public bool CanSelectProvider
        {
            get
            {
                return this._canSelectProvider;
            }

            set
            {
                if (this._canSelectProvider != value)
                {
                    this._canSelectProvider = value;
                    RaisePropertyChanged();
                }
            }
        }

        private ObservableCollection<CloudProviderItem> _providers = new ObservableCollection<CloudProviderItem>();

        public ObservableCollection<CloudProviderItem> Providers
        {
            get
            {
                return this._providers;
            }

            set
            {
                if (Equals(_providers, value))
                {
                    return;
                }

                _providers = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected cloud provider.
        /// </summary>
        public CloudProviderItem SelectedItem
        {
            get
            {
                return null;
            }

            // Ignores null and the current item. Otherwise it unticks the previous item, stores
            // and ticks the new one, and starts authentication for it.
            set
            {
                if (object.Equals(this._selectedItem, value))
                {
                    return;
                }

                if (value != null && this._selectedItem != value)
                {
                    if (this._selectedItem != null)
                    {
                        this._selectedItem.Checked = false;
                    }

                    this._selectedItem = value;
                    RaisePropertyChanged();

                    if (this._selectedItem != null)
                    {
                        this._selectedItem.Checked = true;
                        this.AuthenticateCloudProvider.Execute(this._selectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the page with the available cloud providers.
        /// </summary>
        public override void Init(CloudProvidersPageModelParameter parameter)
        {
            base.Init(parameter);

            // The setting holds the provider's runtime type name, not its description; null means
            // "None" is ticked.
            string cloudProvider = _settingsService.CloudProvider;

            this.Providers.Add(new CloudProviderItem()
            {
                CloudProvider = null,
                Name = AppResources.None,
                Checked = cloudProvider == null
            });

            foreach (ICloudProvider provider in this._cloudService.GetProviders())
            {
                this.Providers.Add(new CloudProviderItem()
                {
                    CloudProvider = provider,
                    Name = provider.Description,
                    Checked = cloudProvider == provider.GetType().Name
                });
            }

            // Assigned to the field directly, not through SelectedItem, so opening the page does
            // not start authentication. When no item is ticked this stays null.
            this._selectedItem = this.Providers.Where(x => x.Checked).FirstOrDefault();
        }

        /// <summary>
        /// Page is being unloaded and user returns to the previous page.
        /// </summary>
        protected override async Task Closed()
        {
            // Saves the choice as the provider's type name, or null for "None". A null selection
            // leaves the setting unchanged.
            if (this._selectedItem != null)
            {
                if (this._selectedItem.CloudProvider != null)
                {
                    this._settingsService.CloudProvider = this._selectedItem.CloudProvider.GetType().Name;
                }
                else
                {
                    this._settingsService.CloudProvider = null;
                }
            }

            await base.Closed();
        }

        /// <summary>
        /// Handles the ViewBackButtonPressed event of the CloudProvidersPageModel control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Galtadex.Mobile.FreshBackButtonPressedEventArgs"/> instance containing the event data.</param>
        protected override void ViewBackButtonPressed(object sender, FreshBackButtonPressedEventArgs e)
        {
            base.ViewBackButtonPressed(sender, e);

            // Set after the base call, so a back press counts as handled, and is blocked, while
            // provider selection is turned off.
            e.Handled = !this.CanSelectProvider;
        }

        /// <summary>
        /// Services injected through the constructor: settings hold the chosen provider name, and
        /// the cloud service supplies the provider list.
        /// </summary>
        private ISettingsService _settingsService;

        private ICloudService _cloudService;

        private CloudProviderItem _selectedItem;
    }
}
