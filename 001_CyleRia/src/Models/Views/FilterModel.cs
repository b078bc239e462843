/*
 * Holds the user's current content filter: selectable category options, focus groups, media kinds,
 * a length range in minutes and a keyword. The length setters keep Min and Max consistent by
 * clearing the other bound when they conflict, and the media and length setters also raise change
 * notification for the derived display strings MediaString and LengthString. ClearAllOptions
 * resets everything to defaults, replacing option lists with new instances so bound views see the
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using CyleRia.Extensions;
using CyleRia.Models.Enums;

namespace CyleRia.Models.Views
{
    public class FilterModel : BindableBase
    {
        /// <summary>
        /// All three media kinds start enabled, so a fresh filter includes every media type.
        /// </summary>
        bool _includeAudio = true;
        bool _includeAudioWithSlides = true;
        bool _includeVideo = true;

        /// <summary>
        /// -1 means the bound is unset; LengthString and the cross-checks in the setters rely on
        /// that value.
        /// </summary>
        int _minLength = -1;
        int _maxLength = -1;

        ObservableRangeCollection<FilterItemModel> _filterCategories;

        List<FilterCategoryModel> _filterFocuseGroups;

        /// <summary>
        /// Set only while one length setter resets the other, so the nested setter skips its own
        /// cross-check and the two do not bounce between each other.
        /// </summary>
        bool _ignoreLengthValidation;

        string _keywordSearch;

        public ObservableRangeCollection<FilterItemModel> FilterCategories { get { return _filterCategories; } set { SetProperty(ref _filterCategories, value); } }

        public List<FilterCategoryModel> FilterFocuseGroups { get { return _filterFocuseGroups; } set { SetProperty(ref _filterFocuseGroups, value); } }

        /// <summary>
        /// MediaString depends on the three include flags, so each of their setters raises its
        /// change as well.
        /// </summary>
        public bool IncludeAudio { get { return _includeAudio; } set { SetProperty(ref _includeAudio, value); RaisePropertyChanged(nameof(MediaString)); } }

        public string KeywordSearch { get { return _keywordSearch; } set { SetProperty(ref _keywordSearch, value); } }

        public bool IncludeAudioWithSlides { get { return _includeAudioWithSlides; } set { SetProperty(ref _includeAudioWithSlides, value); RaisePropertyChanged(nameof(MediaString)); } }

        public bool IncludeVideo { get { return _includeVideo; } set { SetProperty(ref _includeVideo, value); RaisePropertyChanged(nameof(MediaString)); } }

        public int MinLength
        {
            get
            {
                return _minLength;
            }
            set
            {
                SetProperty(ref _minLength, value);

                // A minimum above the maximum clears the maximum; for example, Min 30 with Max 20
                // leaves Max at -1 and LengthString reads "At least 30 min".
                if (!_ignoreLengthValidation && _minLength > _maxLength)
                {
                    _ignoreLengthValidation = true;
                    MaxLength = -1;
                    _ignoreLengthValidation = false;
                }

                RaisePropertyChanged(nameof(LengthString));
            }
        }

        public int MaxLength
        {
            get
            {
                return _maxLength;
            }
            // Mirror of MinLength: a maximum (other than -1) below the minimum clears the minimum.
            set
            {
                SetProperty(ref _maxLength, value);

                if (!_ignoreLengthValidation && _maxLength != -1 && _maxLength < _minLength)
                {
                    _ignoreLengthValidation = true;
                    MinLength = -1;
                    _ignoreLengthValidation = false;
                }

                RaisePropertyChanged(nameof(LengthString));
            }
        }

        public string LengthString
        {
            get
            {
                // Picks the text from which bounds are set; for example, Min -1 and Max 15 give
                // "Up to 15 min", while Min 10 and Max 20 give "from 10 min — till 20 min".
                if (MinLength == -1 && MaxLength == -1)
                {
                    return " —";
                }

                if(MinLength == -1 && MaxLength > 0)
                {
                    return $"Up to {MaxLength} min";
                }

                if (MinLength > 0 && MaxLength == -1)
                {
                    return $"At least {MinLength} min";
                }

                return $"from {MinLength} min — till {MaxLength} min";
            }
        }

        public string MediaString
        {
            get
            {
                // Joins the enabled media kinds in a fixed order with ", "; for example, audio off
                // with slides and video on gives "Audio w/ Slides, Video", and all three off gives
                // an empty string.
                var media = string.Empty;

                if (IncludeAudio)
                {
                    media += "Audio";
                }

                if (IncludeAudioWithSlides)
                {
                    if (!string.IsNullOrEmpty(media))
                    {
                        media += ", Audio w/ Slides";
                    }
                    else
                    {
                        media += "Audio w/ Slides";
                    }
                }

                if (IncludeVideo)
                {
                    if (!string.IsNullOrEmpty(media))
                    {
                        media += ", Video";
                    }
                    else
                    {
                        media += "Video";
                    }
                }

                return media;
            }
        }

        /// <summary>
        /// Restores the default filter: deselects category and focus-group options, clears both
        /// length bounds, re-enables all media kinds and empties the keyword.
        /// </summary>
        internal void ClearAllOptions()
        {
            if (FilterCategories != null)
            {
                foreach (var category in FilterCategories)
                {
                    if (category.FilterOptions != null)
                    {
                        // Only Level, Intensity, Style and Teacher categories have their
                        // selections cleared; other category types keep their options untouched.
                        if (category.Type == FilterType.Level ||
                            category.Type == FilterType.Intensity ||
                            category.Type == FilterType.Style ||
                            category.Type == FilterType.Teacher)
                        {
                            // The existing option objects are deselected in place; ToList runs the
                            // lazy Select and yields a new list, so the FilterOptions setter sees
                            // a different reference and notifies.
                            category.FilterOptions = category.FilterOptions.Select(i =>
                            {
                                i.IsSelected = false;
                                return i;
                            })
                            .ToList();
                        }
                    }
                }
            }

            if (FilterFocuseGroups != null)
            {
                foreach (var group in FilterFocuseGroups)
                {
                    group.FilterOptions = group.FilterOptions.Select(i =>
                    {
                        i.IsSelected = false;
                        return i;
                    })
                    .ToList();
                }

                // Wrapping the groups in a new list makes FilterFocuseGroups raise its own change,
                // since the groups themselves were only modified in place.
                FilterFocuseGroups = new List<FilterCategoryModel>(FilterFocuseGroups);
            }

            // Min is cleared first so the -1 minimum cannot exceed any remaining maximum; then Max
            // is cleared.
            MinLength = -1;
            MaxLength = -1;
            IncludeAudio = true;
            IncludeVideo = true;
            IncludeAudioWithSlides = true;
            KeywordSearch = string.Empty;
        }

        public void TriggerPropertyChanged(string name)
        {
            RaisePropertyChanged(name);
        }
    }
}
