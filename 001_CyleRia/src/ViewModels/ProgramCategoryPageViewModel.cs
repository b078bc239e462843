/*
 * Shows the programs of one category passed in through navigation, arranged in pairs so the view
 * can show them two per row. Initialize reads the category, sets the page title and loads the
 * programs through the data manager while a loading dialog is visible. It then rebuilds
 * ProgramsTuple from scratch. Selecting a program opens its details page, but only while the
 * device is online.
 */
using Acr.UserDialogs;
using Prism.Navigation;
using System.Windows.Input;
using CyleRia.Contracts.Managers;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using Xamarin.Forms;
using System;
using CyleRia.Contracts.Services;

namespace CyleRia.ViewModels
{
    /// <summary>
    /// Yoga categories page model.
    /// </summary>
    public class ProgramCategoryPageViewModel : ViewModelBase
    {
        #region -- Private helpers --

        private readonly IDataManager _dataManager;
        private ProgramCategoryModel _category;
        /// <summary>
        /// Each tuple is one row: Item1 is the left program and Item2 the right one.
        /// </summary>
        private ObservableRangeCollection<Tuple<ProgramModel, ProgramModel>> _programsTuple;

        #endregion

        public ProgramCategoryModel Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        public ObservableRangeCollection<Tuple<ProgramModel, ProgramModel>> ProgramsTuple
        {
            get => _programsTuple;
            set => SetProperty(ref _programsTuple, value);
        }

        public ICommand SelectProgramCommand => new SingleExecutionCommand<ProgramModel>((program) =>
        {
            // When offline, a selection is ignored without any message.
            if (IsInternetConnectivity)
            {
                // The navigation task is not awaited, so the command returns as soon as navigation
                // starts. The program travels under ConstantHelper.ProgramParameter.
                NavigationService
                    .NavigateAsync<ProgramDetailsPageViewModel>(new NavigationParameters { { ConstantHelper.ProgramParameter, program } }).ConfigureAwait(false);
            }
        });
        
        /// <summary>
        /// yoga cate page view m o d e l.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="dataManager">Data manager.</param>
        public ProgramCategoryPageViewModel(INavigationService navigationService,
                                            IDataManager dataManager)
                                            : base(navigationService)
        {
            _dataManager = dataManager;
        }

        /// <summary>
        /// Initialize the asynchronous.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public async override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without a category parameter nothing loads and ProgramsTuple stays unset.
            if (parameters.ContainsKey(ConstantHelper.ProgramCategoryParameter))
            {
                Category = parameters[ConstantHelper.ProgramCategoryParameter] as ProgramCategoryModel;
                Title = Category.CategoryName;
                // The loading dialog spans the GetPrograms call and the pairing loop.
                UserDialogs.Instance.ShowLoading();

                var programs = await _dataManager.GetPrograms(Category.Id);

                var newProgramList = new ObservableRangeCollection<Tuple<ProgramModel, ProgramModel>>();

                if (programs != null)
                {
                    // Steps two at a time. For 5 programs the loop runs with i = 0, 2, 4 and
                    // builds the pairs (0,1), (2,3) and (4, filler). The filler is a ProgramModel
                    // whose Id is -1, so every tuple has two non-null items.
                    for (int i = 0; i < programs.Count; i = i + 2)
                    {
                        newProgramList.Add(new Tuple<ProgramModel, ProgramModel>(
                            programs[i],
                            (i + 1 < programs.Count) ? programs[i + 1] : new ProgramModel { Id = -1 }));
                    }
                }

                // Assigns a new collection instead of adding to the old one. Bindings get one
                // property change. A null result from GetPrograms leaves an empty list.
                ProgramsTuple = new ObservableRangeCollection<Tuple<ProgramModel, ProgramModel>>(newProgramList);

                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
