/*
 * Builds and maintains the side menu of the master-detail shell. Initialize creates the entries in
 * a fixed order: home, classes, programs, favorites, downloads, account, join when online and not
 * subscribed, support, and about. It then subscribes to the menu navigation event and marks the
 * entry that matches the destination in the parameters, falling back to home. Every entry's
 * command goes through Navigate, which clears other selections and opens the page inside the
 * navigation page. Connectivity changes recolor entries by offline availability. The first
 * reconnection after an offline start refreshes access state, rebuilds the account entry and adds
 * or removes the join entry.
 */
namespace CyleRia.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Prism.Events;
    using Prism.Mvvm;
    using Prism.Navigation;
    using CyleRia.Contracts.Managers;
    using CyleRia.Contracts.Services;
    using CyleRia.Events;
    using CyleRia.Extensions;
    using CyleRia.Helpers;
    using CyleRia.Managers;
    using CyleRia.Models.Enums;
    using CyleRia.Models.Views;

	public class MenuPageViewModel : ViewModelBase
	{
        private readonly IEventAggregator _eventAggregator;
        private readonly IDownloadManager _downloadsManager;
		/// <summary>
		/// The list is a plain List, so in-place Add, Insert and Remove raise no change
		/// notification; the code assigns a fresh copy through MenuItems to make bindings refresh.
		/// </summary>
		private List<MenuItemModel> _menuItems;

		public List<MenuItemModel> MenuItems
		{
			get => this._menuItems;
			set => this.SetProperty(ref this._menuItems, value);
		}

        /// <summary>
        /// Set when Initialize runs without a connection; ConnectivityChanged clears it on the
        /// first reconnection so the access refresh runs only once.
        /// </summary>
        private bool _startedWithoutInternetConnection;
        /// <summary>
        /// Static, so it is shared by every instance; Initialize unsubscribes the previous token
        /// first, leaving only the latest menu subscribed to MenuNavigationEvent.
        /// </summary>
        private static SubscriptionToken _eventAggregatorSubscriptionToken;

		/// <summary>
		/// Does nothing for subscribers. An index of -1, or one at or past the end, appends; for
		/// example, with 7 items, index 6 inserts before the last entry and index 7 appends.
		/// </summary>
		private void AddJoinNow(int index = -1)
		{
			if(AccessManager.AccessState != AccessStateEnum.Subscription) {
				MenuItemModel joinItem = new MenuItemModel() {
					ImageName = "ic_join_now.png",
					Title = "Join Now",
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
						await this.Navigate<JoinPageViewModel>(item);
					}),
					IsAvailableOfflie = false,
					ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable,
					ViewModelType = typeof(JoinPageViewModel)
				};
				if(index == -1 || MenuItems.Count <= index) {
					MenuItems.Add(joinItem);
				} else {
					MenuItems.Insert(index, joinItem);
				}
			}
		}

		private void UpdateAccountItem(MenuItemModel accountItem)
		{
			// Unknown and device-level trial states are treated as not signed in, so the entry
			// leads to login instead of account.
			if(AccessManager.AccessState == AccessStateEnum.Unknown ||
				AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrial ||
				AccessManager.AccessState == AccessStateEnum.DeviceRegisteredTrialExpired)
			{
				accountItem.Title = "Login or Create Account";
				accountItem.NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item =>
				{
					// The parameters object is created lazily on first tap and then stored on the
					// item, which also passes it to Navigate.
					if(item.NavigationParams == null)
					{
						item.NavigationParams = new NavigationParameters();
					}
                    // The login page reads these keys: after login it goes to the account page,
                    // and because the origin is the menu, register opens inside the menu's
                    // navigation page.
                    item.NavigationParams.Add(ConstantHelper.NavigateToAfterLogin, typeof(AccountPageViewModel));
                    item.NavigationParams.Add(ConstantHelper.NavigatedFromParameter, typeof(MenuPageViewModel));
					await this.Navigate<LoginPageViewModel>(item);
				});
				accountItem.ViewModelType = typeof(LoginPageViewModel);
			}
			else
			{
				accountItem.Title = "Account";
				accountItem.NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
					await this.Navigate<AccountPageViewModel>(item);
				});
				accountItem.ViewModelType = typeof(AccountPageViewModel);
			}
		}

		/// <summary>
		/// Tapping an already selected entry also closes the drawer. In every case, all entries are
		/// deselected, this one is marked and the page opens inside the navigation page.
		/// </summary>
		private async Task Navigate<TViewModel>(MenuItemModel item) where TViewModel : BindableBase
		{
			if(item.IsItemSelected)
			{
				if(Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.MasterDetailPage masterDetailPage)
				{
					masterDetailPage.IsPresented = false;
				}
			}
			foreach(var menuItem in MenuItems)
			{
				menuItem.IsItemSelected = false;
			}
			item.IsItemSelected = true;
			await this.NavigationService.NavigateFromMenuAsync<NavigationPageViewModel, TViewModel>(item.NavigationParams);
		}

		public MenuPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IDownloadManager downloadManager)
			: base(navigationService)
		{
            this._eventAggregator = eventAggregator;
            this._downloadsManager = downloadManager;
			// Stores this instance's navigation service in the static
			// NavigationExtention.NavigationService, so the most recently built menu's service is
			// the one kept there.
			NavigationExtention.NavigationService = this.NavigationService; 
		} 

		public override async void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);
			// The origin must be the string page name; a Type value under this key fails the as
			// cast and skips the popup.
			if(parameters.ContainsKey(ConstantHelper.NavigatedFromParameter) && 
			   parameters[ConstantHelper.NavigatedFromParameter] as string == nameof(RegisterPageViewModel))
			{
				await this.NavigationService.ShowPopup<AccessPopupPageViewModel>(ConstantHelper.AccessPopupPage, new NavigationParameters
				{
					{ ConstantHelper.PopupPageTypeParameter, ConstantHelper.RegistrationCompletePopup }
				});
			} 
			// Runs on every arrival at the menu, not only the first.
			_downloadsManager.StartDownloadingAfterLaunch(); 
		}

		public override void Initialize(INavigationParameters parameters)
		{ 
			// Home starts in the Selected state. Downloads and About get no ItemState here, so
			// they keep whatever MenuItemModel initializes.
			MenuItems = new List<MenuItemModel>
			{
				new MenuItemModel {
					ImageName = "ic_home.png",
					Title = "Home",
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
					   await this.Navigate<HomePageViewModel>(item);
					}),
					ItemState = MenuStateEnum.Selected,
					ViewModelType = typeof(HomePageViewModel),
					IsAvailableOfflie = false
				},
				new MenuItemModel {
					ImageName = "ic_all_classes.png",
					Title = "All Classes",
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
						await this.Navigate<AllClassesPageViewModel>(item);
					}),
					ViewModelType = typeof(AllClassesPageViewModel),
					IsAvailableOfflie = false,
					ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable
				},
				new MenuItemModel {
					ImageName = "ic_all_programs.png",
					Title = "All Programs",
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
						await this.Navigate<ProgramsPageViewModel>(item);
					}),
					ViewModelType = typeof(ProgramsPageViewModel),
					IsAvailableOfflie = false,
					ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable
				},
				new MenuItemModel {
					ImageName = "ic_favorite.png",
					Title = "My Favorites",
					IsAvailableOfflie = false,
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
						// Favorites and downloads pass the three signed-in states, a popup key and
						// the navigation as a callback to ValidateAccess.
						await ValidateAccess(new List<AccessStateEnum>{
							AccessStateEnum.Subscription,
							AccessStateEnum.UserRegisteredTrial,
							AccessStateEnum.UserRegisteredTrialExpired
						}, ConstantHelper.NeedAccountToAccessPopup, async () => {
							await this.Navigate<FavoritesPageViewModel>(item);
						});
					}),
					ViewModelType = typeof(FavoritesPageViewModel),
					ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable
				},
				new MenuItemModel {
					ImageName = "ic_downloads.png",
					Title = "My Downloads",
					NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
						await ValidateAccess(new List<AccessStateEnum>{
							AccessStateEnum.Subscription,
							AccessStateEnum.UserRegisteredTrial,
							AccessStateEnum.UserRegisteredTrialExpired
						}, ConstantHelper.NeedAccountToAccessPopup, async () => {
							await this.Navigate<DownloadsPageViewModel>(item);
						});
					}),
					ViewModelType = typeof(DownloadsPageViewModel),
					IsAvailableOfflie = true
				}
			};

			// Title, command and ViewModelType are filled in by UpdateAccountItem according to the
			// current access state.
			MenuItemModel accountItem = new MenuItemModel
			{
				ImageName = "ic_account.png",
				IsAvailableOfflie = false,
				ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable
			};
			UpdateAccountItem(accountItem);

			MenuItemModel supportItem = new MenuItemModel {
				ImageName = "ic_support.png",
				Title = "Support",
				NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
					await this.Navigate<SupportPageViewModel>(item);
				}),
				ViewModelType = typeof(SupportPageViewModel),
				IsAvailableOfflie = false,
				ItemState = ConnectivityService.IsConnected ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable
			};

			MenuItemModel aboutItem = new MenuItemModel {
				ImageName = "ic_about.png",
				Title = "About",
				NavigateCommand = new SingleExecutionCommand<MenuItemModel>(async item => {
					await this.Navigate<AboutPageViewModel>(item);
				}),
				ViewModelType = typeof(AboutPageViewModel),
				IsAvailableOfflie = true
			};
			MenuItems.Add(accountItem);
			// When offline at start, join is left out here; ConnectivityChanged inserts it after
			// the account entry on reconnection.
			if(ConnectivityService != null && ConnectivityService.IsConnected)
			{
				AddJoinNow();
			}
			MenuItems.Add(supportItem);
			MenuItems.Add(aboutItem);

			// Posted to the main thread so a new list instance is assigned after the in-place adds
			// above, triggering the binding refresh.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
				MenuItems = new List<MenuItemModel>(this._menuItems.ToList());
			});

			base.Initialize(parameters);

			if(_eventAggregatorSubscriptionToken != null)
			{
				this._eventAggregator.GetEvent<MenuNavigationEvent>().Unsubscribe(_eventAggregatorSubscriptionToken);
				_eventAggregatorSubscriptionToken = null;
			}

			_eventAggregatorSubscriptionToken = this._eventAggregator.GetEvent<MenuNavigationEvent>().Subscribe(OnNavigateToMenuItem);

			System.Type viewModelType = null;
			// Both keys are checked; if both are present, NavigatingToParameter is applied last
			// and its page type wins.
			if(parameters.ContainsKey(ConstantHelper.NavigateToAfterLogin))
			{
				viewModelType = parameters[ConstantHelper.NavigateToAfterLogin] as System.Type;
				OnNavigateToMenuItem(viewModelType);
			}
			if(parameters.ContainsKey(ConstantHelper.NavigatingToParameter))
			{
				viewModelType = parameters[ConstantHelper.NavigatingToParameter] as System.Type;
				OnNavigateToMenuItem(viewModelType);
			}

            // With no destination, home is marked selected; its ItemState was already Selected in
            // the list above.
            if(viewModelType == null)
            {
                var selectedItem = this.MenuItems.FirstOrDefault(m => m.ViewModelType == typeof(HomePageViewModel));
                if(selectedItem != null)
                {
                    selectedItem.IsItemSelected = true;
                }
            }

			_startedWithoutInternetConnection = !IsInternetConnectivity;
			
		}

		/// <summary>
		/// First resets every entry to selected-free and available or unavailable by connectivity,
		/// then selects the match. Register maps to the account entry in either of its two forms. A
		/// null type selects nothing, because every entry has a ViewModelType.
		/// </summary>
		private void OnNavigateToMenuItem(System.Type viewModelType)
		{
			foreach(var menuItem in MenuItems)
			{
				menuItem.IsItemSelected = false;
				if(IsInternetConnectivity)
				{
					menuItem.ItemState = MenuStateEnum.NotSelected;
				}
				else
				{
					menuItem.ItemState = menuItem.IsAvailableOfflie ? MenuStateEnum.NotSelected : MenuStateEnum.NotAvailable;
				}
			}
			MenuItemModel itemToSelect = null;
			if(viewModelType == typeof(RegisterPageViewModel)) {
				itemToSelect = MenuItems.FirstOrDefault(i => i.ViewModelType == typeof(LoginPageViewModel) || i.ViewModelType == typeof(AccountPageViewModel));
			} else {
				itemToSelect = MenuItems.FirstOrDefault(i => i.ViewModelType == viewModelType);
			}
			if(itemToSelect != null) {
				itemToSelect.IsItemSelected = true;
				itemToSelect.ItemState = MenuStateEnum.Selected;
			}
		}

		protected override async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			base.ConnectivityChanged(sender, e);  
			// Runs only on the first transition to online after an offline start.
			if(this._startedWithoutInternetConnection && IsInternetConnectivity)
			{
				this._startedWithoutInternetConnection = false;
				await AccessManager.UpdateAccessState();
				var accountItem = MenuItems.FirstOrDefault(i => i.ViewModelType == typeof(LoginPageViewModel) || i.ViewModelType == typeof(AccountPageViewModel));
				if(accountItem != null)
				{
					UpdateAccountItem(accountItem);
				}
				var joinItem = MenuItems.FirstOrDefault(i => i.ViewModelType == typeof(JoinPageViewModel));
				if(joinItem == null)
				{
					// The join entry goes right after the account entry; for example, account at
					// index 5 inserts at 6. If no account entry exists, IndexOf returns -1, which
					// stays -1 and appends.
					int index = MenuItems.IndexOf(accountItem);
					if(index >= 0)
						index++;
					AddJoinNow(index);
				} 
				else
				{
					// A subscription gained while offline removes the existing join entry.
					if(AccessManager.AccessState == AccessStateEnum.Subscription)
					{
						MenuItems.Remove(joinItem);
					}
				}
				// A fresh list instance makes the binding pick up the inserted or removed join
				// entry.
				MenuItems = new List<MenuItemModel>(this._menuItems.ToList());
			}
			// Selected entries always show Selected; otherwise, offline-unavailable entries show
			// NotAvailable and the rest show NotSelected.
			foreach(var item in MenuItems)
			{
				if(IsInternetConnectivity)
				{
					item.ItemState = item.IsItemSelected ? MenuStateEnum.Selected : MenuStateEnum.NotSelected;
				} 
				else
				{
					if(item.IsAvailableOfflie)
					{
						item.ItemState = item.IsItemSelected ? MenuStateEnum.Selected : MenuStateEnum.NotSelected;
					}
					else
					{
						item.ItemState = item.IsItemSelected ? MenuStateEnum.Selected : MenuStateEnum.NotAvailable;
					}
				}
			}
		}
	}
}
