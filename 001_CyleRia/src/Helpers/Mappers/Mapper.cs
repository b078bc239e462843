/*
 * Converts between the app's API, view and database models through extension methods, each
 * building a new target object from its source. API class data enters through ClassesApiToClasses
 * or ClassApiModelToClassModel, which prefix image paths, choose durations and stream URLs, and
 * nest reviews via ReviewsApiModelToReviewModel. The program and category mappers reuse these, so
 * every class is built the same way. Class and file models round-trip to their database forms,
 * where enums become ints, the duration a string and URIs absolute strings, and the reverse
 * mappers parse them back. The methods hold no shared state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using CyleRia.Extensions;
using CyleRia.Models.Api;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;
using TargetIdiom = Xamarin.Forms.TargetIdiom;
using Device = Xamarin.Forms.Device;

namespace CyleRia.Helpers.Mappers
{
    public static class Mapper
    {
        /// <summary>
        /// Maps elements in order, so the result has one entry per input. apiItems itself must not
        /// be null, but null elements become empty ClassModel objects through the null check in
        /// ClassApiModelToClassModel.
        /// </summary>
        public static List<ClassModel> ClassesApiToClasses(this List<ClassApiModel> apiItems)
        {
            var classes = new List<ClassModel>();
            foreach (var item in apiItems)
            {
                classes.Add(item.ClassApiModelToClassModel());
            }

            return classes;
        }

        public static ClassModel ClassApiModelToClassModel(this ClassApiModel item)
        {
            // A null item is reported through LogHelper.Error and turned into a default ClassModel
            // instead of throwing, so list mappers keep their element count.
            if (item == null)
            {
                LogHelper.Error(new Exception("ClassApiModel null"));
                return new ClassModel();
            }
            // Image paths are prefixed with BaseImageUrl, and a null ImageUrl falls back to the
            // thumbnail path. Duration uses the Length text when TimeSpan.TryParse accepts it,
            // e.g. "00:45:00" gives 45 minutes; otherwise it uses LengthInMins, with null meaning
            // zero. Blank stream and preview URLs stay null, and all others get StreamFormat
            // appended. MediaType text goes through GetMediaType, and Reviews goes through
            // ReviewsApiModelToReviewModel, which accepts a null list.
            var model = new ClassModel
            {
                Id = item.ID,
                ImageUrlThumb = ConstantHelper.BaseImageUrl + item.ThumbnailUrl,
                ImageUrl = item.ImageUrl != null ? ConstantHelper.BaseImageUrl + item.ImageUrl : ConstantHelper.BaseImageUrl + item.ThumbnailUrl,
                Level = item.Level,
                Intensity = item.Intensity,
                Name = item.Title,
                Duration = TimeSpan.TryParse(item.Length, out var result) ? result : new TimeSpan(0, item.LengthInMins ?? 0, 0),
                RatedStars = item.Rating,
                MainCategory = item.PrimaryCategory,
                Description = item.Description,
                ClassCatetories = new List<ClassCategory>
                                {
                                    new ClassCategory
                                    {
                                        // The primary category is always the first entry and the
                                        // only one flagged as main; any additional categories are
                                        // appended after it below.
                                        Name = item.PrimaryCategory,
                                        IsMainCategory = true
                                    }
                                },
                Authour = item.Teacher,
                StreamUrl = string.IsNullOrWhiteSpace(item.StreamURL) ? null : item.StreamURL + ConstantHelper.StreamFormat,
                PreviewStreamURL = string.IsNullOrWhiteSpace(item.PreviewURL) ? null : item.PreviewURL + ConstantHelper.StreamFormat,
                Props = item.Props,
                MediaType = item.MediaType.GetMediaType(),
                ShareUrl = item.ShareURL,
                SupportingMediaUrl = item.SupportingMediaURL,
                DownloadUrl = item.DownloadURL,
                IsEnabled = item.IsEnabled,
                Reviews = ReviewsApiModelToReviewModel(item.Reviews),
                ParentId = item.ParentID,
                IsFavorite = item.IsFavorite,
                Notes = item.MyNotes
            };

            // Additional categories follow the primary one with IsMainCategory false; a name
            // repeating the primary category is added again, not filtered out.
            if (item.AdditionalCategories != null)
            {
                foreach (var additionalCategory in item.AdditionalCategories)
                {
                    model.ClassCatetories.Add(new ClassCategory
                    {
                        Name = additionalCategory,
                        IsMainCategory = false
                    });
                }
            }

            // RelatedItems is always created, even when the API sends none, so callers get an
            // empty collection rather than null.
            model.RelatedItems = new ObservableRangeCollection<BaseContentModel>();
            if (item.RelatedItems != null)
            {
                foreach (var relatedItem in item.RelatedItems)
                {
                    // Related entries are lighter ClassModel objects with no full image,
                    // description or stream URLs. Their duration comes only from LengthInMins, and
                    // IsEnabled is forced to true.
                    model.RelatedItems.Add(new ClassModel
                    {
                        Id = relatedItem.ID,
                        ImageUrlThumb = ConstantHelper.BaseImageUrl + relatedItem.ThumbnailUrl,
                        Name = relatedItem.Title,
                        Authour = relatedItem.Teacher,
                        Intensity = relatedItem.Intensity,
                        RatedStars = relatedItem.Rating,
                        Level = relatedItem.Level,
                        MediaType = relatedItem.MediaType.GetMediaType(),
                        MainCategory = relatedItem.PrimaryCategory,
                        Duration = new TimeSpan(0, relatedItem.LengthInMins ?? 0, 0),
                        IsFavorite = relatedItem.IsFavorite,
                        IsEnabled = true
                    });
                }
            }

            return model;
        }

        /// <summary>
        /// A null list gives an empty result. Each review keeps its API id and gets its comments
        /// nested as child ReviewModel objects.
        /// </summary>
        public static List<ReviewModel> ReviewsApiModelToReviewModel(this List<ReviewApiModel> list)
        {
            var reviews = new List<ReviewModel>();
            
            if (list != null)
            {
                foreach (var reviewApi in list)
                {
                    var review = new ReviewModel
                    {
                        Id = reviewApi.ReviewID,
                        Author = reviewApi.DisplayName,
                        Message = reviewApi.ReviewText,
                        Rating = reviewApi.Rating,
                        Date = reviewApi.CreateDate,
                        Comments = new List<ReviewModel>()
                    };

                    if (reviewApi.ReviewComments != null)
                    {
                        // Comment ids are positions that restart for every review, e.g. three
                        // comments get ids 0, 1 and 2, while FatherId keeps the comment's ReviewID
                        // from the API.
                        int idcomment = 0;
                        foreach (var commentApi in reviewApi.ReviewComments)
                        {
                            review.Comments.Add(new ReviewModel
                            {
                                Id = idcomment++,
                                FatherId = commentApi.ReviewID,
                                Date = commentApi.CreateDateTime,
                                Message = commentApi.CommentText,
                                Author = commentApi.DisplayName
                            });
                        }
                    }

                    reviews.Add(review);
                }
            }

            return reviews;
        }

        /// <summary>
        /// Builds the outgoing review from rating and text only; the caller's parentId becomes
        /// ParentID, and the review's own Id is not sent.
        /// </summary>
        public static ReviewApiModel ReviewModelToReviewApiModel(this ReviewModel review, int parentId)
        {
            return new ReviewApiModel
            {
                ParentID = parentId,
                Rating = review.Rating,
                ReviewText = review.Message
            };
        }

        /// <summary>
        /// Reverses the comment mapping above: FatherId, which ReviewsApiModelToReviewModel fills
        /// from the API's ReviewID, goes back out as ReviewID, with parentId as ParentID.
        /// </summary>
        public static ReviewCommentApiModel ReviewModelToReviewCommentApiModel(this ReviewModel review, int parentId)
        {
            return new ReviewCommentApiModel
            {
                ReviewID = review.FatherId,
                ParentID = parentId,
                CommentText = review.Message
            };
        }

        /// <summary>
        /// Stores the Uri as its AbsoluteUri string, so file.Uri must not be null;
        /// FileDbModelToFileModel rebuilds the Uri with new Uri.
        /// </summary>
        public static FileDbModel FileModelToFileDbModel(this FileModel file)
        {
            return new FileDbModel
            {
                Url = file.Uri.AbsoluteUri,
                Name = file.Name,
                TotalDataLength = file.TotalDataLength,
                ReadDataLength = file.ReadDataLength,
                Downloded = file.Downloded
            };
        }

        /// <summary>
        /// new Uri throws if Url is null or not an absolute URI; values written by
        /// FileModelToFileDbModel are absolute.
        /// </summary>
        public static FileModel FileDbModelToFileModel(this FileDbModel file)
        {
            return new FileModel
            {
                Uri = new Uri(file.Url),
                Name = file.Name,
                TotalDataLength = file.TotalDataLength,
                ReadDataLength = file.ReadDataLength,
                Downloded = file.Downloded
            };
        }

        /// <summary>
        /// Each category gets the class Id as its ClassId, and a null category list yields an empty
        /// one.
        /// </summary>
        public static ClassDbModel ClassModelToClassDbModel(this ClassModel classModel)
        {
            var categories = new List<ClassCategoryDbModel>();

            if (classModel.ClassCatetories != null)
            {
                foreach (var category in classModel.ClassCatetories)
                {
                    categories.Add(category.ClassCategoryToClassCategoryDbModel(classModel.Id));
                }
            }

            // Enums are stored as ints and Duration as TimeSpan.ToString text, e.g. 45 minutes
            // becomes "00:45:00", which ClassDbModelToClassModel reads back with TimeSpan.Parse.
            // DownloadUrl passes through new Uri, so here it must be a non-null absolute URI or
            // the constructor throws.
            return new ClassDbModel
            {
                Id = classModel.Id,
                Name = classModel.Name,
                ImageUrlThumb = classModel.ImageUrlThumb,
                ImageUrl = classModel.ImageUrl,
                Authour = classModel.Authour,
                RatedStars = classModel.RatedStars,
                Description = classModel.Description,
                IsFavorite = classModel.IsFavorite,
                Level = classModel.Level,
                Intensity = classModel.Intensity,
                MainCategory = classModel.MainCategory,
                MediaType = (int)classModel.MediaType,
                StreamUrl = classModel.StreamUrl,
                DownloadUrl = new Uri(classModel.DownloadUrl).AbsoluteUri,
                PreviewStreamURL = classModel.PreviewStreamURL,
                Props = classModel.Props,
                ShareUrl = classModel.ShareUrl,
                SupportingMediaUrl = classModel.SupportingMediaUrl,
                Duration = classModel.Duration.ToString(),
                ClassCatetories = categories,
                DownloadState = (int)classModel.DownloadState,
                Notes = classModel.Notes
            };
        }

        public static ClassCategoryDbModel ClassCategoryToClassCategoryDbModel(this ClassCategory category, int classId)
        {
            return new ClassCategoryDbModel
            {
                ClassId = classId,
                Name = category.Name,
                IsMainCategory = category.IsMainCategory
            };
        }

        /// <summary>
        /// Inverse of ClassModelToClassDbModel: the ints are cast back to MediaTypeEnum and
        /// DownloadStateEnum, categories drop their ClassId, and IsEnabled is always set to true.
        /// </summary>
        public static ClassModel ClassDbModelToClassModel(this ClassDbModel classModel)
        {
            var categories = new List<ClassCategory>();

            if (classModel.ClassCatetories != null)
            {
                foreach (var category in classModel.ClassCatetories)
                {
                    categories.Add(category.ClassCategoryDbModelToClassCategory());
                }
            }

            // TimeSpan.Parse throws on null or malformed text, so Duration must hold text in the
            // format ClassModelToClassDbModel writes.
            return new ClassModel
            {
                Id = classModel.Id,
                Name = classModel.Name,
                ImageUrlThumb = classModel.ImageUrlThumb,
                ImageUrl = classModel.ImageUrl,
                Authour = classModel.Authour,
                RatedStars = classModel.RatedStars,
                Description = classModel.Description,
                IsFavorite = classModel.IsFavorite,
                Level = classModel.Level,
                Intensity = classModel.Intensity,
                MainCategory = classModel.MainCategory,
                MediaType = (MediaTypeEnum)classModel.MediaType,
                StreamUrl = classModel.StreamUrl,
                DownloadUrl = classModel.DownloadUrl,
                PreviewStreamURL = classModel.PreviewStreamURL,
                Props = classModel.Props,
                ShareUrl = classModel.ShareUrl,
                SupportingMediaUrl = classModel.SupportingMediaUrl,
                Duration = TimeSpan.Parse(classModel.Duration),
                ClassCatetories = categories,
                IsEnabled = true,
                DownloadState = (DownloadStateEnum)classModel.DownloadState,
                Notes = classModel.Notes
            };
        }

        public static ClassCategory ClassCategoryDbModelToClassCategory(this ClassCategoryDbModel category)
        {
            return new ClassCategory
            {
                Name = category.Name,
                IsMainCategory = category.IsMainCategory
            };
        }

        /// <summary>
        /// Matches the API's media type text exactly and case-sensitively, e.g. "SLIDE" gives
        /// AudioWithSlides; null, lowercase or any other text gives Unknown.
        /// </summary>
        private static MediaTypeEnum GetMediaType(this string mediaType)
        {
            switch (mediaType)
            {
                case "AUDIO":
                    return MediaTypeEnum.Audio;
                case "VIDEO":
                    return MediaTypeEnum.Video;
                case "SLIDE":
                    return MediaTypeEnum.AudioWithSlides;
                default:
                    return MediaTypeEnum.Unknown;
            }
        }

        /// <summary>
        /// The input list must not be null. Image paths get the BaseProgramImageUrl prefix, not the
        /// BaseImageUrl used for class images.
        /// </summary>
        public static List<ProgramCategoryModel> ListProgramCategoryApiModelToListProgramCategoryModels(this List<ProgramCategoryApiModel> apiModel)
        {
            var list = new List<ProgramCategoryModel>();

            foreach(var item in apiModel)
            {
                list.Add(new ProgramCategoryModel
                {
                    Id = item.Id,
                    CategoryName = item.CategoryName,
                    Description = item.Description,
                    ImageUrl = ConstantHelper.BaseProgramImageUrl + item.ImageUrl
                });
            }

            return list;
        }

        /// <summary>
        /// Returns an empty list when either the collection or its item list is null.
        /// </summary>
        public static List<ProgramModel> ProgramCollectionApiModelToListProgramModels(this ProgramCollectionApiModel apiModel)
        {
            var list = new List<ProgramModel>();

            if (apiModel?.ProgramListItems != null)
            {
                foreach (var item in apiModel.ProgramListItems)
                {
                    list.Add(item.ProgramApiModelToProgramModel());
                }
            }

            return list;
        }

        public static ProgramModel ProgramApiModelToProgramModel(this ProgramApiModel apiModel)
        {
            // Tablets always use ImageUrl; phones use PhoneImageUrl unless it is blank, then fall
            // back to ImageUrl. The chosen path feeds both ImageUrl and ImageUrlThumb.
            var urlImage = (Device.Idiom == TargetIdiom.Tablet || string.IsNullOrWhiteSpace(apiModel.PhoneImageUrl)) ? apiModel.ImageUrl : apiModel.PhoneImageUrl;

            // The three text lists are copied into new lists, with null becoming empty. Reviews
            // accepts null, and ShareUrl appends the Id to ProgramSharingBaseUrl, e.g. Id 42 ends
            // in "42". YogaClasses is empty when ClassList or its Classes is null.
            return new ProgramModel
            {
                Id = apiModel.Id,
                Name = apiModel.Title,
                CategoryId = apiModel.CategoryID,
                Description = apiModel.Description,
                RatedStars = apiModel.Rating,
                GuidePdfUrl = apiModel.GuideURL,
                IsDailyChallenge = apiModel.IsDailyChallenge,
                WhatYouWillExperience = apiModel.WhatYouWillExperience == null ? new List<string>() : new List<string>(apiModel.WhatYouWillExperience),
                WhoIsThisFor = apiModel.WhoIsThisFor == null ? new List<string>() : new List<string>(apiModel.WhoIsThisFor),
                WhatIsIncluded = apiModel.WhatIsIncluded == null ? new List<string>() : new List<string>(apiModel.WhatIsIncluded),
                ImageUrl = ConstantHelper.BaseImageUrl + urlImage,
                ImageUrlThumb = ConstantHelper.BaseImageUrl + urlImage,
                Reviews = apiModel.Reviews.ReviewsApiModelToReviewModel(),
                ShareUrl = $"{ConstantHelper.ProgramSharingBaseUrl}{apiModel.Id}",
                YogaClasses = apiModel.ClassList?.Classes == null ? new ObservableRangeCollection<ClassModel>() : new ObservableRangeCollection<ClassModel>(apiModel.ClassList.Classes.ClassesApiToClasses())
            };
        }

        /// <summary>
        /// Categories with no ClassList or Classes are skipped, so the result can be shorter than
        /// apiItems; each kept category copies the three filter flags into a MediaFilterModel.
        /// </summary>
        public static List<ClassCategoryModel> ClassCategoriesApiModelToClassCategoriesModel(this List<ClassCategoryApiModel> apiItems)
        {
            var classCategories = new List<ClassCategoryModel>();
            foreach (var item in apiItems)
            {
                if (item.ClassList?.Classes != null)
                {
                    classCategories.Add(new ClassCategoryModel
                    {
                        CategoryId = item.CategoryId,
                        CategoryTitle = item.CategoryTitle,
                        Classes = item.ClassList.Classes.ClassesApiToClasses(),
                        MediaFilter = new MediaFilterModel
                        {
                            FilterIncludeAudio = item.FilterIncludeAudio,
                            FilterIncludeVideo = item.FilterIncludeVideo,
                            FilterIncludeAudioWithSlides = item.FilterIncludeAudioWithSlides
                        }
                    });
                }
            }

            return classCategories;
        }

        /// <summary>
        /// As with class categories, entries with a null ProgramList are dropped, and each kept
        /// entry maps its programs through ProgramCollectionApiModelToListProgramModels.
        /// </summary>
        public static List<ProgramCategoryModel> ProgramCategoriesApiModelToProgramCategoriesModel(this List<ProgramCategoryHomepageApiModel> apiItems)
        {
            var programCategories = new List<ProgramCategoryModel>();
            foreach (var item in apiItems)
            {
                if (item.ProgramList != null)
                {
                    programCategories.Add(new ProgramCategoryModel
                    {
                        Id = item.CategoryId,
                        CategoryName = item.CategoryTitle,
                        Programs = item.ProgramList.ProgramCollectionApiModelToListProgramModels()
                    });
                }
            }

            return programCategories;
        }

        /// <summary>
        /// Copies identity fields only; no password comes across from the API model.
        /// </summary>
        public static UserModel UserApiModelToUserModel(this UserApiModel user)
        {
            return new UserModel
            {
                Username = user.Username,
                DisplayName = user.DisplayName,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName
            };
        }

        /// <summary>
        /// Unlike UserApiModelToUserModel, this direction also copies Password.
        /// </summary>
        public static UserApiModel UserModelToUserApiModel(this UserModel user)
        {
            return new UserApiModel
            {
                Username = user.Username,
                DisplayName = user.DisplayName,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                Password = user.Password
            };
        }

        /// <summary>
        /// accessModeString must not be null, since Replace is called on it. Double quote marks are
        /// removed first, so a value that arrives wrapped in quotes still matches.
        /// </summary>
        public static AccessStateEnum AccessModeStringToEnum(this string accessModeString) 
        {
            accessModeString = accessModeString.Replace("\"", "");

            switch (accessModeString)
            {
                case "DeviceRegisteredTrial":
                    return AccessStateEnum.DeviceRegisteredTrial;
                case "DeviceRegisteredTrialExpired":
                    return AccessStateEnum.DeviceRegisteredTrialExpired;
                case "UserRegisteredTrial":
                    return AccessStateEnum.UserRegisteredTrial;
                case "UserRegisteredTrialExpired":
                    return AccessStateEnum.UserRegisteredTrialExpired;
                // The server text "Subscribed" maps to the differently named Subscription;
                // anything unmatched, including different casing, gives Unknown.
                case "Subscribed":
                    return AccessStateEnum.Subscription;
                default:
                    return AccessStateEnum.Unknown;
            }
        }
    }
}
