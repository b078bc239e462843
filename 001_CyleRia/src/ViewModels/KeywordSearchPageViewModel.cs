/*
 * Edits a keyword filter on its own page and returns it to the previous page. Initialize takes the
 * current keyword and search mode from navigation parameters; on back navigation, OnNavigatedFrom
 * adds the keyword parameter only when something changed, so the caller can tell a real edit from
 * a plain return.
 */
using System.Windows.Input;
using Prism.Navigation;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Enums;

namespace CyleRia.ViewModels
{
    public class KeywordSearchPageViewModel : ViewModelBase
    {
        #region -- Private members region --

        private SearchMode _searchMode;

        private string _prevSearchText;
        private string _searchText;

        #endregion

        #region -- Constructors region --

        public KeywordSearchPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        #endregion

        #region -- Public properties region --

        public string SearchText
        {
            get => _searchText;
            set => this.SetProperty(ref _searchText, value);
        }

        public ICommand ApplyCommand
        {
            get
            {
                // Only navigates back; the keyword is added later by OnNavigatedFrom, which also
                // runs on other back navigations.
                return new SingleExecutionCommand(() => { NavigationService.GoBackAsync(); });
            }
        }

        public ICommand ClearAllCommand
        {
            get
            {
                return new SingleExecutionCommand(() =>
                {
                    SearchText = string.Empty;
                });
            }
        }

        #endregion

        #region -- Overrides --

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (parameters.GetNavigationMode() == NavigationMode.Back)
            {
                // Skips only when both texts are empty, then requires a changed text or a mode
                // other than KeywordsMode. E.g. previous "bike" cleared to "" sends "", but an
                // unchanged "bike" in KeywordsMode sends nothing.
                if (string.IsNullOrEmpty(SearchText) && !string.IsNullOrEmpty(_prevSearchText) ||
                    !string.IsNullOrEmpty(SearchText))
                    if (SearchText != _prevSearchText || _searchMode != SearchMode.KeywordsMode)
                        parameters.Add(ConstantHelper.KeywordSearchParameter, _searchText);
            }

            base.OnNavigatedFrom(parameters);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Remembering the incoming text in _prevSearchText is what lets OnNavigatedFrom detect
            // an edit.
            if (parameters.ContainsKey(ConstantHelper.KeywordSearchParameter))
                SearchText = _prevSearchText = parameters[ConstantHelper.KeywordSearchParameter] as string;

            if (parameters.ContainsKey(ConstantHelper.SearchModeParameter))
                _searchMode = (SearchMode) parameters[ConstantHelper.SearchModeParameter];
        }

        #endregion
    }
}
