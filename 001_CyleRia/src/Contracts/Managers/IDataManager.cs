/*
 * Contract for the app's data layer: filter and sort state per FilterTargetTypeEnum target, paged
 * class queries, class and program details, notes, reviews, comments, favorites, device
 * registration, login, user profile, support messages and subscription calls. Most members return
 * Task results. The filter and sort savers are synchronous, and GetFilters hands its result to a
 * callback instead of returning it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyleRia.Models.Api;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Contracts.Managers
{
    public interface IDataManager
    {
        string Password { get; set; }
        /// <summary>
        /// The FilterModel arrives through callBack rather than as a return value, so a caller must
        /// continue its work inside the callback.
        /// </summary>
        void GetFilters(Action<FilterModel> callBack, FilterTargetTypeEnum targetType);
        void SaveAllClassesFilterState(FilterModel filter);
        void ClearClassesFilter();
        void SaveFavoritesFilterState(FilterModel filter);
        /// <summary>
        /// Returns one page of classes with its paging figures in a named tuple; by default page is
        /// 0, countPerPage is 20 and favoritesOnly is false, so one call with only a filter and
        /// sortType yields the first twenty matches.
        /// </summary>
        Task<(List<ClassModel> yogaClasses, int pageIndex, int pageSize, int totalPages, int count)> GetClasses(FilterModel filter, string sortType, bool favoritesOnly = false, int page = 0, int countPerPage = 20);
        FilterModel GetSelectedFilters(FilterTargetTypeEnum targetType);
        Task<List<SortOptionModel>> GetSortingOptions(FilterTargetTypeEnum targetType);
        void SaveAllClassesSelectedSortOption(SortOptionModel sortOption);
        void SaveFavoritesSelectedSortOption(SortOptionModel sortOption);
        Task<ClassModel> GetClassDetails(int id);
        Task<bool> LogMedia(int classId, string mediatype);
        Task<bool> SaveNotes(int parentId, string notes);
        Task<bool> PostReview(ReviewModel review, int parentId);
        Task<bool> PostComment(ReviewModel comment, int parentId);
        Task<bool> PostIsFavorite(int id, bool isFavorite);
        Task<bool> RemoveFromFavorite(List<ClassModel> classes);
        Task<List<ProgramCategoryModel>> GetProgramCategories();
        Task<List<ProgramModel>> GetPrograms(int? idCategory = null);
        Task<ProgramModel> GetProgramDetails(int id);
        /// <summary>
        /// Returns class and program categories together in one tuple, so one call fills both home
        /// page lists.
        /// </summary>
        Task<(List<ClassCategoryModel> ClassCategories, List<ProgramCategoryModel> ProgramCategories)> GetHomePageData();
        Task<bool> SubscribeForChallenge(int programId, string email);
        Task<bool> RegisterDevice();
        Task<DeviceInfoApiModel> GetDeviceInfo();
        /// <summary>
        /// Days remaining comes back here as a double, while IAccessManager.DaysRemaining is an
        /// int, so a caller passing this value on must convert it.
        /// </summary>
        Task<(AccessStateEnum accessState, double daysRemaining)> GetAccessMode();
        Task<bool> Register(UserModel user);
        /// <summary>
        /// Two overloads return a string: this one takes no arguments, the next takes explicit
        /// credentials and a loginAutomatically flag.
        /// </summary>
        Task<string> Login();
        Task<string> Login(bool loginAutomatically, string username, string password);
        Task<UserModel> GetUserInfo();
        Task<bool> UpdateUserInfo(UserModel user);
        Task<bool> ChangePassword(string oldPassword, string newPassword);
        Task<bool> SendSupportMessage(ContactMessageModel contactMessageModel);
        Task<SubscriptionInfoApiModel> GetSubscriptionInfo();
        Task<bool> PostSubscriptionInfo(SubscriptionInfoApiModel subscriptionInfo);
        Task<SubscriptionOffersApiModel> GetSubscriptionOffers();
        Task VerifySubscriptionAsync();
    }
}
