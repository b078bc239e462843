/*
 * Lists downloaded classes through the filter held in FilterData, with single and bulk deletion
 * and paging. OnNavigatedTo takes a filter passed in by navigation or loads the stored one, then
 * UpdateDownloads fetches the matching classes into _allYogaClasses and works out the page count.
 * UpdateClasses then copies either one page (tablets) or the whole list (other devices) into
 * YogaClasses. Taps go through SelectedClassItem: outside edit mode they open class details, and
 * in edit mode they toggle the item in _selectedClasses. _selectedClasses is a list only between
 * EnableEditModeCommand and CloseEditModeCommand and null at other times.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using CyleRia.Views;
using Acr.UserDialogs;

namespace CyleRia.ViewModels
{
    public class DownloadsPageViewModel : ViewModelBase
    {
        private readonly IDownloadManager _downloadManager;

        /// <summary>
        /// Every class that matches the current filter; YogaClasses holds only the part of it that
        /// is on screen.
        /// </summary>
        private List<ClassModel> _allYogaClasses;
        private ObservableRangeCollection<ClassModel> _yogaClasses;
        private List<ClassModel> _selectedClasses;
        private FilterModel _filter;
        private int _currentPage;
        private int _totalPages;
        /// <summary>
        /// Page size, used only on tablets; other devices show the whole list at once.
        /// </summary>
        private readonly int _countPerPage = 20;
        private bool _isInEditMode;

        /// <summary>
        /// Every page change replaces the collection through this setter, so it also raises the two
        /// paging flags, which depend on _currentPage and _totalPages.
        /// </summary>
        public ObservableRangeCollection<ClassModel> YogaClasses
        {
            get => _yogaClasses;
            set
            {
                SetProperty(ref _yogaClasses, value);
                RaisePropertyChanged(nameof(IsGoNextAvaliable));
                RaisePropertyChanged(nameof(IsGoPrevAvaliable));
            }
        }

        /// <summary>
        /// The getter always returns null, so raising PropertyChanged after a tap pushes null back
        /// to a bound selection and lets the same item be tapped again.
        /// </summary>
        public ClassModel SelectedClassItem
        {
            get { return null; }
            set
            {
                if (value != null)
                {
                    if (IsInEditMode)
                    {
                        UpdateSelectedItems(value);
                        RaisePropertyChanged(nameof(SelectedClassItem));
                    }
                    else
                    {
                        var navParams = new NavigationParameters { { ConstantHelper.ClassParameter, value } };
                        RaisePropertyChanged(nameof(SelectedClassItem));
                        NavigationService.NavigateAsync<ClassDetailsPageViewModel>(navParams);
                    }
                }
            }
        }

        public FilterModel FilterData
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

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

        #region Commands
        /// <summary>
        /// Opens the filter page for the Downloads target; OnNavigatedTo reads a FilterParameter
        /// whenever navigation brings one back.
        /// </summary>
        public SingleExecutionCommand FilterClickedCommand => new SingleExecutionCommand(async () =>
        {
            var prm = new NavigationParameters { { ConstantHelper.FilterTargetTypeParameter, FilterTargetTypeEnum.Downloads } };
            await NavigationService.NavigateAsync<FilterPageViewModel>(prm);
        });

        public SingleExecutionCommand SettingCommand => new SingleExecutionCommand(async () =>
        {
            await NavigationService.NavigateAsync<DownloadsSettingsPageViewModel>();
        });

        /// <summary>
        /// Only tablets ask for confirmation; on other devices the class is deleted at once. The
        /// file is deleted and the class is dropped from both the shown collection and the full
        /// list.
        /// </summary>
        public SingleExecutionCommand<ClassModel> DeleteClassCommand => new SingleExecutionCommand<ClassModel>(async (classModel) =>
        {
            if (classModel == null) return;

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                var answer = await UserDialogs.Instance.ConfirmAsync($"Do you really want to delete class \"{classModel.Name}\"?", okText: "Yes", cancelText: "Cancel");
                if (!answer)
                {
                    return;
                }
            }

            _downloadManager.DeleteFile(classModel);
            YogaClasses.Remove(classModel);
            _allYogaClasses.Remove(classModel);
        });

        public SingleExecutionCommand DeleteSelectdClassesCommand => new SingleExecutionCommand(async () =>
        {
            // An empty or missing selection deletes nothing and only leaves edit mode.
            if (_selectedClasses == null || _selectedClasses.Count <= 0)
            {
                CloseEditModeCommand.Execute(null);
                return;
            }

            // With one selected class the prompt says "1 class"; with 3 it says "3 classes".
            var confirmationMessage = _selectedClasses.Count == 1 ? "1 class" :
                string.Format("{0} classes", _selectedClasses.Count);

            var answer = await UserDialogs.Instance.ConfirmAsync($"Do you really want to delete {confirmationMessage}?", okText: "Yes", cancelText: "Cancel");
            if (!answer)
            {
                return;
            }

            // The loop removes items from the two other lists, never from _selectedClasses, which
            // it is enumerating.
            foreach (var item in _selectedClasses)
            {
                _downloadManager.DeleteFile(item);
                YogaClasses.Remove(item);
                _allYogaClasses.Remove(item);
            }

            CloseEditModeCommand.Execute(null);
        });

        /// <summary>
        /// The tuple carries one filter option to drop and its filter type; with a null tuple the
        /// filter is only saved and the list reloaded. The option is deselected before
        /// SaveFilterState runs and is removed from the category lists after it.
        /// </summary>
        public ICommand ApplyFilterCommand => new SingleExecutionCommand<Tuple<FilterOptionItemModel, FilterType>>((tuple) => 
        {
            if (tuple != null)
            {
                tuple.Item1.IsSelected = false;
            }

            _downloadManager.SaveFilterState(_filter);

            if (tuple != null)
            {
                if (tuple.Item2 != FilterType.Focus)
                {
                    // Non-focus options are removed from the first category whose type matches; if
                    // no category matches, nothing is removed.
                    _filter.FilterCategories.FirstOrDefault(c => c.Type == tuple.Item2)?.FilterOptions.Remove(tuple.Item1);
                }
                else
                {
                    // Focus options can sit in any focus group, so the option is removed from each
                    // group.
                    foreach (var group in _filter.FilterFocuseGroups)
                    {
                        group.FilterOptions.Remove(tuple.Item1);
                    }
                }
            }

            UpdateDownloads();
        });

        public ICommand EnableEditModeCommand => new SingleExecutionCommand(() =>
        {
            // Returning early keeps a selection that is already in progress from being replaced by
            // a new empty list.
            if (IsInEditMode)
            {
                return;
            }
            IsInEditMode = true;
            _selectedClasses = new List<ClassModel>();
            // The field is set directly, bypassing SetProperty, so the change is raised here by
            // hand.
            RaisePropertyChanged("SelectedClasses");
       });

        /// <summary>
        /// Clears IsSelected on each chosen item before emptying the list, so no item stays marked
        /// once edit mode ends.
        /// </summary>
        public ICommand CloseEditModeCommand => new SingleExecutionCommand(() =>
        {
            IsInEditMode = false;
            foreach (var item in _selectedClasses)
            {
                item.IsSelected = false;
            }
            _selectedClasses.Clear();
            _selectedClasses = null;
        });

        public ICommand ItemSelectedCommand => new SingleExecutionCommand<ClassModel>((item) =>
        {
            SelectedClassItem = item;
        });


        /// <summary>
        /// With 3 pages: page 0 allows only next, page 2 allows only previous, and page 1 allows
        /// both.
        /// </summary>
        public bool IsGoPrevAvaliable => _currentPage > 0;
        public bool IsGoNextAvaliable => _currentPage < _totalPages - 1;

        public ICommand MoveToStartCommand => new SingleExecutionCommand(() =>
        {
            _currentPage = 0;
            UpdateClasses();
        });

        public ICommand MoveToPrevCommand => new SingleExecutionCommand(() =>
        {
            if (_currentPage > 0)
			{
                _currentPage--;
                UpdateClasses();
			}
        });

        public ICommand MoveToNextCommand => new SingleExecutionCommand(() =>
        {
            if (_currentPage < _totalPages - 1)
            {
                _currentPage++;
                UpdateClasses();
            }
        });

        public ICommand MoveToEndCommand => new SingleExecutionCommand(() =>
        {
            // Jumps to the last index; with 3 pages, _currentPage becomes 2.
            _currentPage = _totalPages - 1;
            UpdateClasses();
        });
        #endregion

        #region constructor
        public DownloadsPageViewModel(INavigationService navigationService,
            IDownloadManager downloadManager) : base(navigationService)
        {
            _downloadManager = downloadManager;
        }
        #endregion

        #region override methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A filter passed in by navigation replaces FilterData. Without one, the stored filter
            // is loaded only the first time, and the list is still reloaded so that classes
            // downloaded or deleted on other pages appear on return.
            if (parameters.ContainsKey(ConstantHelper.FilterParameter))
            {
                FilterData = parameters[ConstantHelper.FilterParameter] as FilterModel;
                UpdateDownloads();
            }
            else
            {
                if (FilterData == null)
                {
                    FilterData = _downloadManager.GetFilters(true);
                }
                UpdateDownloads();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }
        #endregion


        private void UpdateDownloads()
        {
            // _totalPages is the rounded-up quotient: 45 classes at 20 per page gives ceil(2.25) =
            // 3 pages. If the list shrinks to 15 classes while page 2 is shown, _currentPage is
            // clamped to 0, the last page that still exists.
            _allYogaClasses = _downloadManager.GetDownalodedClasses(FilterData);
            _totalPages = _allYogaClasses == null ? 0 :
                (int)System.Math.Ceiling((double)_allYogaClasses.Count / _countPerPage);
            if (_currentPage >= _totalPages)
                _currentPage = System.Math.Max(0, _totalPages - 1);

            UpdateClasses();
        }

        private void UpdateClasses()
		{
            if (_allYogaClasses == null)
                return;

            // Tablets show a slice: page 1 skips 20 classes and takes the next 20. Other devices
            // get the whole list, and paging has no effect on them.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                YogaClasses = new ObservableRangeCollection<ClassModel>(_allYogaClasses.Skip(_currentPage * _countPerPage)
                               .Take(_countPerPage));
            }
            else
            {
                YogaClasses = new ObservableRangeCollection<ClassModel>(_allYogaClasses);
            }
        }

        /// <summary>
        /// Toggles the item's mark and keeps _selectedClasses in step with it. This runs only in
        /// edit mode, which is the only time the list is non-null.
        /// </summary>
        private void UpdateSelectedItems(ClassModel item)
        {
            item.IsSelected = !item.IsSelected;

            if (item.IsSelected)
                _selectedClasses.Add(item);
            else
                _selectedClasses.Remove(item);

            RaisePropertyChanged("SelectedClasses");
        }
    }
}
