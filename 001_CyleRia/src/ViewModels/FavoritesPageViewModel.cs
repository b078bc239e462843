/*
 * Favorites list that extends the all-classes page and adds a multi-select edit mode for removing
 * several favorites at once. Item taps go through SelectedClassItem. In edit mode a tap toggles
 * the item's IsSelected flag and adds it to or removes it from _selectedClasses; outside edit mode
 * the tap goes to the base class's selection handling. Edit mode and single removals need
 * connectivity. After a successful removal the data is reloaded through the inherited LoadData.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class FavoritesPageViewModel: AllClassesPageViewModel
    {
        private bool _isInEditMode;
        /// <summary>
        /// Null outside edit mode. EnableEditModeCommand creates the list and CloseEditModeCommand
        /// empties it and sets it back to null.
        /// </summary>
        private List<ClassModel> _selectedClasses;
        /// <summary>
        /// Set while a selection is being handled, so any nested set of SelectedClassItem made
        /// during that work is ignored.
        /// </summary>
        private bool _processing;

        public List<ClassModel> SelectedClasses
        {
            get => _selectedClasses;
            set => SetProperty(ref _selectedClasses, value);
        }

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set => SetProperty(ref _isInEditMode, value);
        }

        public int SelectedItemsCount
        {
            // Reads 0 while no selection list exists, which is the case outside edit mode.
            get 
            {
                if(_selectedClasses != null)
                {
                    return _selectedClasses.Count;
                }
                return 0;
            } 
        }
        /// <summary>
        /// Opens the filter page with the Favorites target, and only when online; offline the
        /// command does nothing.
        /// </summary>
        public ICommand OpenFilterCommand => new SingleExecutionCommand(async () =>
        {
            if (IsInternetConnectivity)
            {
                var parameters = new NavigationParameters
                {
                    { ConstantHelper.FilterTargetTypeParameter, FilterTargetTypeEnum.Favorites }
                };
                await NavigationService.NavigateAsync<FilterPageViewModel>(parameters);
            }
           
        });

        public override ClassModel SelectedClassItem
        {
            // The getter always returns null, so the bound list never keeps a highlighted row and
            // tapping the same item again still reaches the setter.
            get => null;
            set
            {
                if(_processing)
                {
                    return;
                }

                if(value == null)
                {
                    return;
                }

                _processing = true;

                if (IsInEditMode)
                {
                    UpdateSelectedItems(value);
                    // Raising the change makes the view read null again, which clears the tap
                    // highlight while the item's own IsSelected flag keeps the checked state.
                    RaisePropertyChanged(nameof(SelectedClassItem));
                }
                else
                {
                    base.SelectedClassItem = value;
                }              

                _processing = false;
            }
        }

        public ICommand ItemSelectedCommand => new SingleExecutionCommand<ClassModel>(item =>
        {
            SelectedClassItem = item;
        });

        public ICommand EnableEditModeCommand => new SingleExecutionCommand(async () =>
        {
            if(IsInEditMode)
            {
                return;
            }

            if(!IsInternetConnectivity)
            {
                await UserDialogs.Instance.AlertAsync("This option isn't available in offline mode");
                return;
            }

            IsInEditMode = true;
            // A new empty list is assigned directly to the field and the change is raised by hand,
            // so the view sees an empty selection each time edit mode opens.
            _selectedClasses = new List<ClassModel>();
            RaisePropertyChanged(nameof(SelectedClasses));
        });

        public ICommand CloseEditModeCommand => new SingleExecutionCommand(() =>
        {
            IsInEditMode = false;
            // The IsSelected flags are reset before the list is dropped, so items reloaded later
            // do not show as checked; afterwards SelectedItemsCount reads 0.
            foreach(var item in _selectedClasses)
            {
                item.IsSelected = false;
            }
            _selectedClasses.Clear();
            _selectedClasses = null;
        });

        public ICommand RemoveFromFavoritesCommand => new SingleExecutionCommand(async () =>
        {
            UserDialogs.Instance.ShowLoading(null);
            // The loading indicator is hidden here only on failure. In that case edit mode and the
            // current selection stay as they were, so the user can try again.
            if (!await DataManager.RemoveFromFavorite(SelectedClasses))
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            CloseEditModeCommand.Execute(null);
            await LoadData();
        });

        public ICommand RemoveItemFromFavoriteCommand => new SingleExecutionCommand<ClassModel>(async (item) =>
        {
            if (!IsInternetConnectivity)
            {
                UserDialogs.Instance.Alert("This option isn't available in offline mode");
                return;
            }

            UserDialogs.Instance.ShowLoading(null);
            // The favorite flag is posted with the item's ParentId, not its own id.
            if (!await DataManager.PostIsFavorite(item.ParentId, false))
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            await LoadData();
        });

        public FavoritesPageViewModel(INavigationService navigationService, 
            IDataManager dataManager, IDownloadManager downloadManager)
            : base(navigationService, dataManager, downloadManager)
        {
            // Set here so the inherited loading treats this page as the favorites list.
            IsFavorites = true;
        }

        private void UpdateSelectedItems(ClassModel item)
        {
            // Toggling the flag first decides the branch: a tap on an unchecked item adds it to
            // the list, and a tap on a checked item removes it.
            item.IsSelected = !item.IsSelected;
            if (item.IsSelected)
            {
                _selectedClasses.Add(item);
            }
            else
            {
                _selectedClasses.Remove(item);
            }

            RaisePropertyChanged(nameof(SelectedClasses));
        }
    }
}
