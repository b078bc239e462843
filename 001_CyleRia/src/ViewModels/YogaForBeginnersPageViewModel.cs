/*
 * Backs the yoga-for-beginners page. Initialize loads the beginner programs into Programs, and the
 * commands navigate to the intro video, to the all-classes list with a beginner filter saved
 * first, or to a chosen program's details. Each command does nothing when IsInternetConnectivity
 * is false.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using System.Collections.Generic;
using System.Windows.Input;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.ViewModels
{
    public class YogaForBeginnersPageViewModel : ViewModelBase
    {
        #region -- Commands declarations --

        /// <summary>
        /// Each read of a command property builds a new command object. The video page gets its URL
        /// through the MediaUrlParameter navigation parameter.
        /// </summary>
        public ICommand PlayCommand => new SingleExecutionCommand(async () =>
        {
            if (IsInternetConnectivity)
            {
                await NavigationService.NavigateAsync<VideoPageViewModel>(new NavigationParameters
                {
                    {
                        ConstantHelper.MediaUrlParameter, ConstantHelper.YogaForBeginnersVideoUrl
                    }
                });
            }
        });

        public ICommand ViewBeginnerClassesCommand => new SingleExecutionCommand(async () =>
        {
            if (IsInternetConnectivity)
            {
                // Builds a filter with one Level category whose only option, "Beginner", is
                // already selected.
                var model = new FilterModel()
                {
                    FilterCategories = new ObservableRangeCollection<FilterItemModel>
                    {
                        new FilterItemModel
                        {
                            Type = FilterType.Level,
                            FilterOptions = new List<FilterOptionItemModel>
                            {
                                new FilterOptionItemModel
                                {
                                    Id = "Beginner",
                                    Title = "Beginner",
                                    IsSelected = true,
                                }
                            },
                        }
                    }
                };

                // The saved filter is cleared before the beginner filter is stored, so the
                // beginner filter replaces earlier filter state rather than adding to it;
                // navigation happens only after it is saved.
                _dataManager.ClearClassesFilter();
                _dataManager.SaveAllClassesFilterState(model);
                await NavigationService.NavigateAsync<AllClassesPageViewModel>();
            }
        });

        /// <summary>
        /// The tapped program is passed to the details page under ProgramParameter.
        /// </summary>
        public ICommand SelectProgramCommand => new SingleExecutionCommand<ProgramModel>(async item =>
        {
            if (IsInternetConnectivity)
            {
                await NavigationService.NavigateAsync<ProgramDetailsPageViewModel>(new NavigationParameters
                {
                    {
                        ConstantHelper.ProgramParameter, item
                    }
                });
            }
        });

        #endregion

        #region -- Public properties --

        private readonly IDataManager _dataManager;

        /// <summary>
        /// Stays null until the first successful load in Initialize.
        /// </summary>
        private ObservableRangeCollection<ProgramModel> _programs;
        public ObservableRangeCollection<ProgramModel> Programs
        {
            get => _programs;
            set => SetProperty(ref _programs, value);
        }

        #endregion

        #region -- Constructors --

        public YogaForBeginnersPageViewModel(INavigationService navigationService,
                                             IDataManager dataManager)
                                             : base(navigationService)
        {
            _dataManager = dataManager;
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Declared async void, so the caller does not wait for the programs to load.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The loading indicator stays up while the programs are fetched for
            // BeginnersProgramsId.
            UserDialogs.Instance.ShowLoading();
            var beginnersPrograms = await _dataManager.GetPrograms(ConstantHelper.BeginnersProgramsId);
            // When the fetch returns null, Programs keeps its previous value, which is null on
            // first load.
            if (beginnersPrograms != null)
            {
                Programs = new ObservableRangeCollection<ProgramModel>(beginnersPrograms);
            }

            // Hides the loading indicator whether or not any programs came back.
            UserDialogs.Instance.HideLoading();
        }

        #endregion
    }
}
