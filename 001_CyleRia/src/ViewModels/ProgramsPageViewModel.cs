/*
 * Loads the program categories when the page initializes and shapes them for the device. On
 * tablets it publishes the categories, then attaches each program to the category whose Id matches
 * the program's CategoryId. On phones it pairs the categories two per row, with a placeholder
 * filling an odd last slot. A loading dialog covers the load. Selecting a category or a program
 * navigates to its page with the selected model as a parameter, but only while connectivity is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Prism.Navigation;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using Xamarin.Forms;

namespace CyleRia.ViewModels
{
	public class ProgramsPageViewModel : ViewModelBase
    {
        #region Properties

        private readonly IDataManager _dataManager;

        private ObservableRangeCollection<ProgramCategoryModel> _programCategories;

        public ObservableRangeCollection<ProgramCategoryModel> ProgramCategories
        {
            get => _programCategories;

            set => SetProperty(ref _programCategories, value);
        }

        private ObservableRangeCollection<Tuple<ProgramCategoryModel, ProgramCategoryModel>> _programCategoriesTuple;

        public ObservableRangeCollection<Tuple<ProgramCategoryModel, ProgramCategoryModel>> ProgramCategoriesTuple
        {
            get => _programCategoriesTuple;

            set => SetProperty(ref _programCategoriesTuple, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command. With no connectivity a tap does nothing
        /// and shows no message.
        /// </summary>
        public ICommand SelectCategoryCommand => new SingleExecutionCommand<ProgramCategoryModel>(
	        (category) =>
	        {
		        if (IsInternetConnectivity)
		        {
			        NavigationService.NavigateAsync<ProgramCategoryPageViewModel>(
				        new NavigationParameters()
				        {
					        {ConstantHelper.ProgramCategoryParameter, category}
				        });
		        }
	        });

        public ICommand SelectProgramCommand => new SingleExecutionCommand<ProgramModel>(
	        (program) =>
	        {
		        if (IsInternetConnectivity)
		        {
			        NavigationService.NavigateAsync<ProgramDetailsPageViewModel>(
				        new NavigationParameters()
				        {
					        {ConstantHelper.ProgramParameter, program}
				        });
		        }
	        });

		#endregion

		#region Constructor

		public ProgramsPageViewModel(
            INavigationService navigationService,
            IDataManager dataManager) : base(navigationService)
        {
            _dataManager = dataManager;
        }

		#endregion

		#region Public methods

		/// <summary>
		/// Declared async void, so the caller does not wait for it: the page appears first and the
		/// collections fill in as each await completes.
		/// </summary>
		public override async void Initialize(INavigationParameters parameters)
        {
			base.Initialize(parameters);

			UserDialogs.Instance.ShowLoading();

			var categories = await _dataManager.GetProgramCategories();

			if (categories != null)
			{
				// Other idioms, such as desktop, set neither collection, so nothing is shown
				// there.
				if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
				{
					// Published before the programs are fetched so the tablet list can show
					// categories right away.
					ProgramCategories = new ObservableRangeCollection<ProgramCategoryModel>(categories);

					var programs = await _dataManager.GetPrograms();

					if (programs != null)
					{
						foreach (var program in programs)
						{
							// A program whose CategoryId matches no category is dropped, and a
							// category's Programs list is created only when its first program
							// arrives.
							var category = categories.FirstOrDefault(c => c.Id == program.CategoryId);

							if (category != null)
							{
								if (category.Programs == null)
								{
									category.Programs = new List<ProgramModel>();
								}

								category.Programs.Add(program);
							}
						}

						// A new collection instance is assigned so SetProperty raises a change
						// after the Programs lists were filled in on the existing category
						// objects.
						ProgramCategories = new ObservableRangeCollection<ProgramCategoryModel>(categories);
					}
				}
				else if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
				{
					var tupleCategories = new ObservableRangeCollection<Tuple<ProgramCategoryModel,ProgramCategoryModel>>();

					// Steps by two. For example, 5 categories give the pairs (0,1), (2,3) and (4,
					// placeholder), and the placeholder's Id of -1 marks the empty right cell.
					for (int i = 0; i < categories.Count; i = i + 2)
					{
						tupleCategories.Add(new Tuple<ProgramCategoryModel, ProgramCategoryModel>(categories[i], (i+1 >= categories.Count) ? new ProgramCategoryModel() { Id = -1} : categories[i+1]));
					}

					ProgramCategoriesTuple = new ObservableRangeCollection<Tuple<ProgramCategoryModel, ProgramCategoryModel>>(tupleCategories);
				}
			}

			// Reached after a null category result as well, so the dialog does not stay open in
			// that case.
			UserDialogs.Instance.HideLoading();
        }

		#endregion
    }
}
