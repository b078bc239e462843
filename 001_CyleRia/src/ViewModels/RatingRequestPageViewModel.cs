/*
 * Drives one popup view model that plays three roles: asking whether the user loves the app,
 * offering support, and asking for a store rating. The role comes from a type string in the
 * navigation parameters, and Initialize turns it into the title, text and button visibility flags.
 * Yes and No close the current popup and then open a new instance of this view model for the next
 * step. Yes on the ask step leads to rate, No leads to support, and Yes on support goes to the
 * contact page. Rate records the choice in settings and opens the store review page for the
 * current platform.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.StoreReview;
using Prism.Events;
using Prism.Navigation;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using Constants = CyleRia.Helpers.ConstantHelper;

namespace CyleRia.ViewModels
{
	public class RatingRequestPageViewModel : Prism.Mvvm.BindableBase, INavigationAware, IInitialize
	{
		private readonly INavigationService _navigationService;

		private bool _showTitle;
		private string _title;
		private bool _showText;
		private string _text;
		private bool _showYesNo;
		private bool _showRate;


		private const string _titleLoveQuestion = "Do you love our app?";
		/// <summary>
		/// The embedded line break makes this title show on two lines.
		/// </summary>
		private const string _titleThankYou = "Thank you!\r\nRate our app now!!!";

		private const string _textSupport = "Would you like to get support or give us feedback to make our app better?";


		/// <summary>
		/// Kept from Initialize so the commands know which step they are answering. It is null when
		/// no type was passed, and then Yes and No only close the popup.
		/// </summary>
		public string PopupPageTypeParameter { get; set; }

		public bool ShowTitle
		{
			get => _showTitle;
			set => SetProperty(ref _showTitle, value);
		}

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public bool ShowText
		{
			get => _showText;
			set => SetProperty(ref _showText, value);
		}

		public string Text
		{
			get => _text;
			set => SetProperty(ref _text, value);
		}

		public bool ShowYesNo
		{
			get => _showYesNo;
			set => SetProperty(ref _showYesNo, value);
		}

		public bool ShowRate
		{
			get => _showRate;
			set => SetProperty(ref _showRate, value);
		}

		/// <summary>
		/// Closes first, then opens the follow-up. On the rate step, which hides Yes and No, this
		/// only closes.
		/// </summary>
		public ICommand YesCommand => new SingleExecutionCommand(async () =>
		{
			await _navigationService.ClosePopup();

			if (PopupPageTypeParameter == Constants.RatingRequestAskPopup)
			{
				await _navigationService.ShowPopup<RatingRequestPageViewModel>(Constants.RatingRequestPopupPage,
					new NavigationParameters { { Constants.PopupPageTypeParameter, Constants.RatingRequestRatePopup } });
			}
			else if (PopupPageTypeParameter == Constants.RatingRequestSupportPopup)
			{
				await _navigationService.NavigateAsync<ContactPageViewModel>();
			}
		});


		/// <summary>
		/// No has a follow-up only on the ask step, where it opens the support step; on the support
		/// step it just closes.
		/// </summary>
		public ICommand NoCommand => new SingleExecutionCommand(async () =>
		{
			await _navigationService.ClosePopup();

			if (PopupPageTypeParameter == Constants.RatingRequestAskPopup)
			{
				await _navigationService.ShowPopup<RatingRequestPageViewModel>(Constants.RatingRequestPopupPage,
					new NavigationParameters { { Constants.PopupPageTypeParameter, Constants.RatingRequestSupportPopup } });
			}
		});


		public ICommand RateCommand => new SingleExecutionCommand(async () =>
		{
			await _navigationService.ClosePopup();

			// The flag is set before the store page opens, even if the store call then fails.
			Settings.UserHasSelectedReview = true;

			string appId = string.Empty;

			// Only iOS and Android select a store id here.
			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
			{
				appId = Constants.iOSStoreId;
			}
			else if(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
			{
				appId = Constants.AndroidStoreId;
			}

			CrossStoreReview.Current.OpenStoreReviewPage(appId);
		});


		public ICommand CloseCommand => new SingleExecutionCommand(async () =>
		{
			await _navigationService.ClosePopup();
		});



		public RatingRequestPageViewModel(INavigationService navigationService)
		{
			_navigationService = navigationService;
		}


		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}


		public void OnNavigatedTo(INavigationParameters parameters)
		{
		}


		/// <summary>
		/// Each recognized type sets all six display properties, so no value carries over from
		/// another step. A missing key or an unknown type leaves every flag at its default of false
		/// and shows nothing. A non-string value becomes null through the as cast.
		/// </summary>
		public void Initialize(INavigationParameters parameters)
		{
			if (parameters.ContainsKey(Constants.PopupPageTypeParameter))
			{
				var type = parameters[Constants.PopupPageTypeParameter] as string;
				PopupPageTypeParameter = type;

				if (type == Constants.RatingRequestAskPopup)
				{
					ShowTitle = true;
					Title = _titleLoveQuestion;
					ShowText = false;
					Text = "";
					ShowYesNo = true;
					ShowRate = false;
				}
				else if (type == Constants.RatingRequestSupportPopup)
				{
					ShowTitle = false;
					Title = "";
					ShowText = true;
					Text = _textSupport;
					ShowYesNo = true;
					ShowRate = false;
				}
				else if (type == Constants.RatingRequestRatePopup)
				{
					ShowTitle = true;
					Title = _titleThankYou;
					ShowText = false;
					Text = "";
					ShowYesNo = false;
					ShowRate = true;
				}
			}
		}
	}
}
