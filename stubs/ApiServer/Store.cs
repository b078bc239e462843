// Stand-in for the app's content API and support-desk servers: their data, accounts and rules, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CyleRia.ApiServer
{
    /// <summary>
    /// The data file: content, filter and sort options, home sections, offers and accounts registered
    /// on fixed dates. Ids of styles, teachers, levels, intensities and focuses are filter option ids.
    /// </summary>
    public class DataFile
    {
        public string PublicAccessToken { get; set; }
        public FilterSet Filters { get; set; }
        public List<ClassRecord> Classes { get; set; } = new List<ClassRecord>();
        public List<Review> Reviews { get; set; } = new List<Review>();
        public List<ProgramCategory> ProgramCategories { get; set; } = new List<ProgramCategory>();
        public List<ProgramRecord> Programs { get; set; } = new List<ProgramRecord>();
        public List<HomePageRecord> Pages { get; set; } = new List<HomePageRecord>();
        public List<OfferRecord> SubscriptionOffers { get; set; } = new List<OfferRecord>();
        public List<DeviceRecord> Devices { get; set; } = new List<DeviceRecord>();
        public List<UserRecord> Users { get; set; } = new List<UserRecord>();
        public List<string> ExtraMedia { get; set; } = new List<string>();
    }

    public class FilterItem { public string ID { get; set; } public string FilterItemName { get; set; } }
    public class FilterFocus { public string CategoryName { get; set; } public List<FilterItem> FilterItems { get; set; } }
    public class SortOption { public string SortName { get; set; } public string SortType { get; set; } }

    public class FilterSet
    {
        public List<FilterItem> Styles { get; set; }
        public List<FilterItem> Teachers { get; set; }
        public List<FilterItem> Levels { get; set; }
        public List<FilterItem> Intensities { get; set; }
        public List<FilterFocus> Focuses { get; set; }
        public List<SortOption> SortOptions { get; set; }
    }

    public class ClassRecord
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>Style option ids; the first one is the primary category.</summary>
        public List<string> Styles { get; set; } = new List<string>();
        public string Teacher { get; set; }
        public string Level { get; set; }
        public string Intensity { get; set; }
        public List<string> Focuses { get; set; } = new List<string>();
        public int LengthInMins { get; set; }
        public string MediaType { get; set; }
        public double Rating { get; set; }
        public DateTime Added { get; set; }
        public int Plays { get; set; }
        public bool IsEnabled { get; set; }
        public string StreamURL { get; set; }
        public string PreviewURL { get; set; }
        public string DownloadURL { get; set; }
        public string SupportingMediaURL { get; set; }
        public string ShareURL { get; set; }
        public string Props { get; set; }
        public List<int> Related { get; set; } = new List<int>();
    }

    public class ProgramRecord
    {
        public int Id { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string GuideURL { get; set; }
        public string ImageUrl { get; set; }
        public string PhoneImageUrl { get; set; }
        public double Rating { get; set; }
        public bool IsDailyChallenge { get; set; }
        public List<string> WhatYouWillExperience { get; set; }
        public List<string> WhoIsThisFor { get; set; }
        public List<string> WhatIsIncluded { get; set; }
        public List<int> ClassIds { get; set; } = new List<int>();
    }

    public class HomePageRecord
    {
        public string PageName { get; set; }
        public List<ClassSectionRecord> ClassSections { get; set; } = new List<ClassSectionRecord>();
        public List<ProgramSectionRecord> ProgramSections { get; set; } = new List<ProgramSectionRecord>();
    }

    public class ClassSectionRecord
    {
        public int CategoryId { get; set; }
        public string CategoryTitle { get; set; }
        public string SortType { get; set; }
        public int Count { get; set; }
        public bool FilterIncludeAudio { get; set; }
        public bool FilterIncludeVideo { get; set; }
        public bool FilterIncludeAudioWithSlides { get; set; }
    }

    public class ProgramSectionRecord
    {
        public int CategoryId { get; set; }
        public string CategoryTitle { get; set; }
        public List<int> ProgramIds { get; set; } = new List<int>();
    }

    public class OfferRecord
    {
        public string StoreSubscriptionId { get; set; }
        public string DisplayDiscountDesc { get; set; }
        public decimal Price { get; set; }
        public decimal? IntroductoryPrice { get; set; }
        public bool UsesIntroductory { get; set; }
        public string SubscriptionName { get; set; }
        public int Months { get; set; }
    }

    public class DeviceRecord
    {
        public string DeviceType { get; set; }
        public string DeviceId { get; set; }
        public string DeviceInfo { get; set; }
        public string OsVersion { get; set; }
        public DateTime Registered { get; set; }
    }

    public class UserRecord
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Registered { get; set; }
    }

    // ---- JSON shapes the app reads and sends (property names are the keys) ----

    public class Review
    {
        public int ReviewID { get; set; }
        public int ParentID { get; set; }
        public int Rating { get; set; }
        public string DisplayName { get; set; }
        public string ReviewText { get; set; }
        public DateTime CreateDate { get; set; }
        public List<ReviewComment> ReviewComments { get; set; } = new List<ReviewComment>();
    }

    public class ReviewComment
    {
        public int ReviewID { get; set; }
        public int ParentID { get; set; }
        public string CommentText { get; set; }
        public string DisplayName { get; set; }
        public DateTime CreateDateTime { get; set; }
    }

    public class ProgramCategory
    {
        public int Id { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }

    public class ClassApiModel
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ImageUrl { get; set; }
        public string Level { get; set; }
        public string Intensity { get; set; }
        public string Length { get; set; }
        public int? LengthInMins { get; set; }
        public double Rating { get; set; }
        public string PrimaryCategory { get; set; }
        public List<string> AdditionalCategories { get; set; }
        public string Teacher { get; set; }
        public string StreamURL { get; set; }
        public string PreviewURL { get; set; }
        public string Props { get; set; }
        public string MediaType { get; set; }
        public string ShareURL { get; set; }
        public string SupportingMediaURL { get; set; }
        public string DownloadURL { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsFavorite { get; set; }
        public string MyNotes { get; set; }
        public List<Review> Reviews { get; set; }
        public List<ClassApiModel> RelatedItems { get; set; }
    }

    public class ClassesCollectionApiModel
    {
        public List<ClassApiModel> Classes { get; set; }
        public int? PageNum { get; set; }
        public int? NumPerPage { get; set; }
        public int? TotalPages { get; set; }
        public int? TotalClasses { get; set; }
    }

    public class ClassFiltersApiModel
    {
        public List<string> Styles { get; set; }
        public List<string> Teachers { get; set; }
        public List<string> Levels { get; set; }
        public List<string> Intensities { get; set; }
        public List<string> Focuses { get; set; }
        public int MaximumLengthMins { get; set; }
        public int MinimumLengthMins { get; set; }
        public bool IncludeAudio { get; set; }
        public bool IncludeVideo { get; set; }
        public bool IncludeAudioWithSlides { get; set; }
        public bool FavoritesOnly { get; set; }
        public string KeywordSearch { get; set; }
        public string SortType { get; set; }
    }

    public class ProgramApiModel
    {
        public int Id { get; set; }
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string GuideURL { get; set; }
        public string ImageUrl { get; set; }
        public string PhoneImageUrl { get; set; }
        public double Rating { get; set; }
        public bool IsDailyChallenge { get; set; }
        public List<string> WhatYouWillExperience { get; set; }
        public List<string> WhoIsThisFor { get; set; }
        public List<string> WhatIsIncluded { get; set; }
        public List<Review> Reviews { get; set; }
        public ClassesCollectionApiModel ClassList { get; set; }
    }

    public class UserApiModel
    {
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
    }

    public class FavoriteApiModel { public int ParentId { get; set; } public bool IsFavorite { get; set; } }
    public class NotesBody { public int ParentId { get; set; } public string Notes { get; set; } }

    public class DeviceBody
    {
        public string DeviceType { get; set; }
        public string DeviceId { get; set; }
        public string DeviceInfo { get; set; }
        public string OsVersion { get; set; }
    }

    public class SubscriptionInfoApiModel
    {
        public string StoreSubscriptionPayType { get; set; }
        public string StoreSubscriptionId { get; set; }
        public string StoreSubscriptionToken { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionStatusMessage { get; set; }
        public DateTime? NextSubcriptionPaymentDueDate { get; set; }
    }

#pragma warning disable IDE1006 // the support desk's JSON keys are lower case
    public class TicketApiModel
    {
        public Ticket ticket { get; set; }

        public class Ticket
        {
            public long id { get; set; }
            public string subject { get; set; }
            public Comment comment { get; set; }
            public Requester requester { get; set; }
            public List<Custom_Field> custom_fields { get; set; }
            public DateTime created_at { get; set; }
            public string authorization { get; set; }
        }

        public class Comment { public string body { get; set; } public List<string> uploads { get; set; } }
        public class Requester { public string name { get; set; } public string email { get; set; } }
        public class Custom_Field { public long id { get; set; } public string value { get; set; } }
    }
#pragma warning restore IDE1006

    // ---- in-memory state ----

    public class Session
    {
        public string Token { get; set; }
        public DeviceRecord Device { get; set; }
        public UserRecord User { get; set; }
        public DateTime Expires { get; set; }
    }

    public class SubscriptionRecord
    {
        public SubscriptionInfoApiModel Info { get; set; }
        public DateTime Started { get; set; }
        public DateTime NextDue { get; set; }
    }

    public class MediaLogRecord { public int ClassId { get; set; } public string MediaType { get; set; } public string Username { get; set; } public string DeviceId { get; set; } public DateTime At { get; set; } }
    public class ChallengeSignup { public int ProgramId { get; set; } public string Email { get; set; } public string Username { get; set; } public DateTime At { get; set; } }
    public class UploadRecord { public string Token { get; set; } public string FileName { get; set; } public byte[] Bytes { get; set; } }

    /// <summary>
    /// Everything the servers know: the data file plus what clients posted. Every member takes the
    /// one lock, so the servers' routes can call them from any thread.
    /// </summary>
    public class ApiStore
    {
        /// <summary>Trial lengths the app states; fixed here, no setting changes them.</summary>
        public const int DeviceTrialDays = 5;
        public const int UserTrialDays = 15;
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(24);

        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public object Lock { get; } = new object();
        public DataFile Data { get; }
        public Dictionary<string, Session> Sessions { get; } = new Dictionary<string, Session>();
        public Dictionary<string, HashSet<int>> Favorites { get; } = new Dictionary<string, HashSet<int>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, Dictionary<int, string>> Notes { get; } = new Dictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, SubscriptionRecord> Subscriptions { get; } = new Dictionary<string, SubscriptionRecord>(StringComparer.OrdinalIgnoreCase);
        public List<MediaLogRecord> MediaLogs { get; } = new List<MediaLogRecord>();
        public List<ChallengeSignup> ChallengeSignups { get; } = new List<ChallengeSignup>();
        public List<UploadRecord> Uploads { get; } = new List<UploadRecord>();
        public List<TicketApiModel.Ticket> Tickets { get; } = new List<TicketApiModel.Ticket>();
        /// <summary>Paths under /media/ that the data points at (class media, guides, extra media).</summary>
        public HashSet<string> MediaPaths { get; } = new HashSet<string>(StringComparer.Ordinal);

        public ApiStore(string dataPath)
        {
            Data = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(dataPath), Json);
            var loaded = DateTime.UtcNow;
            // Registration dates are UTC and never later than now, so no data can lengthen a trial.
            foreach (var d in Data.Devices)
            {
                d.Registered = Clamp(d.Registered, loaded);
            }
            foreach (var u in Data.Users)
            {
                u.Registered = Clamp(u.Registered, loaded);
            }
            foreach (var r in Data.Reviews)
            {
                foreach (var c in r.ReviewComments)
                {
                    c.ReviewID = r.ReviewID;
                    c.ParentID = r.ParentID;
                }
            }
            var urls = Data.Classes.SelectMany(c => new[] { c.StreamURL, c.PreviewURL, c.DownloadURL, c.SupportingMediaURL })
                .Concat(Data.Programs.Select(p => p.GuideURL)).Concat(Data.ExtraMedia);
            foreach (var url in urls.Where(u => u != null && u.StartsWith("/media/", StringComparison.Ordinal)))
            {
                MediaPaths.Add(url.Substring("/media/".Length));
            }
        }

        private static DateTime Clamp(DateTime date, DateTime now)
        {
            var utc = date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date.ToUniversalTime();
            return utc > now ? now : utc;
        }

        public static bool IsEmail(string text) => !string.IsNullOrWhiteSpace(text) && EmailRegex.IsMatch(text.Trim());

        // ---- accounts and tokens ----

        public Session Authenticate(string token)
        {
            if (string.IsNullOrEmpty(token) || !Sessions.TryGetValue(token, out var session))
            {
                return null;
            }
            if (session.Expires <= DateTime.UtcNow)
            {
                Sessions.Remove(token);
                return null;
            }
            return session;
        }

        public Session Issue(DeviceRecord device, UserRecord user)
        {
            var session = new Session
            {
                Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant(),
                Device = device,
                User = user,
                Expires = DateTime.UtcNow + TokenLifetime
            };
            Sessions[session.Token] = session;
            return session;
        }

        public DeviceRecord FindDevice(string deviceType, string deviceId) =>
            Data.Devices.FirstOrDefault(d => d.DeviceId == deviceId && string.Equals(d.DeviceType, deviceType, StringComparison.OrdinalIgnoreCase));

        public UserRecord FindUser(string username) =>
            Data.Users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A subscription posted for the user wins while it runs; otherwise the trial counts from the
        /// user's registration (15 days) or, for a device token, from the device's (5 days).
        /// </summary>
        public (string AccessMode, double TrialDaysRemaining) AccessFor(Session session)
        {
            var now = DateTime.UtcNow;
            if (session.User != null)
            {
                if (Subscriptions.TryGetValue(session.User.Username, out var sub) && sub.NextDue > now)
                {
                    return ("Subscribed", 0);
                }
                var userLeft = UserTrialDays - (now - session.User.Registered).TotalDays;
                return userLeft > 0 ? ("UserRegisteredTrial", Math.Ceiling(userLeft)) : ("UserRegisteredTrialExpired", 0);
            }
            var deviceLeft = DeviceTrialDays - (now - session.Device.Registered).TotalDays;
            return deviceLeft > 0 ? ("DeviceRegisteredTrial", Math.Ceiling(deviceLeft)) : ("DeviceRegisteredTrialExpired", 0);
        }

        // ---- content ----

        private string OptionName(List<FilterItem> options, string id) =>
            options?.FirstOrDefault(o => o.ID == id)?.FilterItemName ?? id;

        private IEnumerable<FilterItem> AllFocusItems => Data.Filters.Focuses?.SelectMany(f => f.FilterItems) ?? Enumerable.Empty<FilterItem>();

        /// <summary>
        /// Values the app sends as option ids; a value that is no id but an option's name (the app's
        /// beginner shortcut sends the level title "Beginner") stands for that option.
        /// </summary>
        private static HashSet<string> ResolveIds(List<string> values, IEnumerable<FilterItem> options)
        {
            var set = new HashSet<string>();
            foreach (var value in values.Where(v => !string.IsNullOrWhiteSpace(v)))
            {
                var option = options?.FirstOrDefault(o => o.ID == value)
                             ?? options?.FirstOrDefault(o => string.Equals(o.FilterItemName, value, StringComparison.OrdinalIgnoreCase));
                set.Add(option?.ID ?? value);
            }
            return set;
        }

        public List<Review> ReviewsOf(int parentId) =>
            Data.Reviews.Where(r => r.ParentID == parentId).OrderByDescending(r => r.CreateDate).ToList();

        private double RatingOf(int parentId, double fallback)
        {
            var ratings = Data.Reviews.Where(r => r.ParentID == parentId && r.Rating > 0).Select(r => r.Rating).ToList();
            return ratings.Count > 0 ? Math.Round(ratings.Average(), 1) : fallback;
        }

        public int PlaysOf(ClassRecord c) => c.Plays + MediaLogs.Count(l => l.ClassId == c.ID);

        public ClassApiModel ToApi(ClassRecord c, Session session, Func<string, string> abs, bool details)
        {
            var user = session?.User?.Username;
            var model = new ClassApiModel
            {
                ID = c.ID,
                ParentID = c.ParentID,
                Title = c.Title,
                Description = c.Description,
                ThumbnailUrl = c.ThumbnailUrl,
                ImageUrl = c.ImageUrl,
                Level = OptionName(Data.Filters.Levels, c.Level),
                Intensity = OptionName(Data.Filters.Intensities, c.Intensity),
                Length = TimeSpan.FromMinutes(c.LengthInMins).ToString(@"hh\:mm\:ss"),
                LengthInMins = c.LengthInMins,
                Rating = RatingOf(c.ParentID, c.Rating),
                PrimaryCategory = c.Styles.Count > 0 ? OptionName(Data.Filters.Styles, c.Styles[0]) : null,
                AdditionalCategories = c.Styles.Skip(1).Select(s => OptionName(Data.Filters.Styles, s))
                    .Concat(c.Focuses.Select(f => OptionName(AllFocusItems.ToList(), f))).ToList(),
                Teacher = OptionName(Data.Filters.Teachers, c.Teacher),
                StreamURL = abs(c.StreamURL),
                PreviewURL = abs(c.PreviewURL),
                Props = c.Props,
                MediaType = c.MediaType,
                ShareURL = abs(c.ShareURL),
                SupportingMediaURL = abs(c.SupportingMediaURL),
                DownloadURL = abs(c.DownloadURL),
                IsEnabled = c.IsEnabled,
                IsFavorite = user != null && Favorites.TryGetValue(user, out var favs) && favs.Contains(c.ParentID)
            };
            if (details)
            {
                model.MyNotes = user != null && Notes.TryGetValue(user, out var notes) && notes.TryGetValue(c.ParentID, out var text) ? text : null;
                model.Reviews = ReviewsOf(c.ParentID);
                model.RelatedItems = c.Related.Select(id => Data.Classes.FirstOrDefault(r => r.ID == id)).Where(r => r != null)
                    .Select(r => ToApi(r, session, abs, false)).ToList();
            }
            return model;
        }

        /// <summary>Classes that pass the filter, in the order of its sort type.</summary>
        public List<ClassRecord> Query(ClassFiltersApiModel filter, Session session)
        {
            IEnumerable<ClassRecord> items = Data.Classes;
            var styles = ResolveIds(filter.Styles ?? new List<string>(), Data.Filters.Styles);
            var teachers = ResolveIds(filter.Teachers ?? new List<string>(), Data.Filters.Teachers);
            var levels = ResolveIds(filter.Levels ?? new List<string>(), Data.Filters.Levels);
            var intensities = ResolveIds(filter.Intensities ?? new List<string>(), Data.Filters.Intensities);
            var focuses = ResolveIds(filter.Focuses ?? new List<string>(), AllFocusItems);
            if (styles.Count > 0) items = items.Where(c => c.Styles.Any(styles.Contains));
            if (teachers.Count > 0) items = items.Where(c => teachers.Contains(c.Teacher));
            if (levels.Count > 0) items = items.Where(c => levels.Contains(c.Level));
            if (intensities.Count > 0) items = items.Where(c => intensities.Contains(c.Intensity));
            if (focuses.Count > 0) items = items.Where(c => c.Focuses.Any(focuses.Contains));
            if (filter.MinimumLengthMins > 0) items = items.Where(c => c.LengthInMins >= filter.MinimumLengthMins);
            if (filter.MaximumLengthMins > 0) items = items.Where(c => c.LengthInMins <= filter.MaximumLengthMins);

            // The app drops false flags from its JSON; a body with none set asks for no media limit.
            if (filter.IncludeAudio || filter.IncludeVideo || filter.IncludeAudioWithSlides)
            {
                items = items.Where(c => (c.MediaType == "AUDIO" && filter.IncludeAudio)
                                         || (c.MediaType == "VIDEO" && filter.IncludeVideo)
                                         || (c.MediaType == "SLIDE" && filter.IncludeAudioWithSlides));
            }
            if (filter.FavoritesOnly)
            {
                var favs = session?.User != null && Favorites.TryGetValue(session.User.Username, out var f) ? f : new HashSet<int>();
                items = items.Where(c => favs.Contains(c.ParentID));
            }
            if (!string.IsNullOrWhiteSpace(filter.KeywordSearch))
            {
                var words = filter.KeywordSearch.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                items = items.Where(c =>
                {
                    var text = $"{c.Title} {c.Description} {OptionName(Data.Filters.Teachers, c.Teacher)}";
                    return words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
                });
            }
            return Sort(items, filter.SortType).ToList();
        }

        /// <summary>Sort types of the data's sort options; an unknown or missing one takes the first option.</summary>
        public IEnumerable<ClassRecord> Sort(IEnumerable<ClassRecord> items, string sortType)
        {
            var known = Data.Filters.SortOptions?.FirstOrDefault(o => string.Equals(o.SortType, sortType, StringComparison.OrdinalIgnoreCase))
                        ?? Data.Filters.SortOptions?.FirstOrDefault();
            switch (known?.SortType)
            {
                case "Rating":
                    return items.OrderByDescending(c => RatingOf(c.ParentID, c.Rating)).ThenBy(c => c.ID);
                case "Popular":
                    return items.OrderByDescending(PlaysOf).ThenBy(c => c.ID);
                case "Shortest":
                    return items.OrderBy(c => c.LengthInMins).ThenBy(c => c.ID);
                case "Longest":
                    return items.OrderByDescending(c => c.LengthInMins).ThenBy(c => c.ID);
                case "Title":
                    return items.OrderBy(c => c.Title, StringComparer.OrdinalIgnoreCase).ThenBy(c => c.ID);
                default:
                    return items.OrderByDescending(c => c.Added).ThenBy(c => c.ID);
            }
        }

        public ClassesCollectionApiModel Page(List<ClassRecord> all, int pageNum, int numPerPage, Session session, Func<string, string> abs)
        {
            if (numPerPage <= 0)
            {
                numPerPage = 20;
            }
            var totalPages = (all.Count + numPerPage - 1) / numPerPage;
            // A page past the end (the set shrank since the last call) gives the last page.
            pageNum = Math.Max(0, Math.Min(pageNum, totalPages - 1));
            return new ClassesCollectionApiModel
            {
                Classes = all.Skip(pageNum * numPerPage).Take(numPerPage).Select(c => ToApi(c, session, abs, false)).ToList(),
                PageNum = pageNum,
                NumPerPage = numPerPage,
                TotalPages = totalPages,
                TotalClasses = all.Count
            };
        }

        public ClassesCollectionApiModel AllOf(IEnumerable<ClassRecord> classes, Session session, Func<string, string> abs)
        {
            var list = classes.ToList();
            return Page(list, 0, Math.Max(1, list.Count), session, abs);
        }

        public ProgramApiModel ToApi(ProgramRecord p, Session session, Func<string, string> abs, bool details)
        {
            var classes = p.ClassIds.Select(id => Data.Classes.FirstOrDefault(c => c.ID == id)).Where(c => c != null);
            return new ProgramApiModel
            {
                Id = p.Id,
                CategoryID = p.CategoryID,
                Title = p.Title,
                Description = p.Description,
                GuideURL = abs(p.GuideURL),
                ImageUrl = p.ImageUrl,
                PhoneImageUrl = p.PhoneImageUrl,
                Rating = RatingOf(p.Id, p.Rating),
                IsDailyChallenge = p.IsDailyChallenge,
                WhatYouWillExperience = p.WhatYouWillExperience,
                WhoIsThisFor = p.WhoIsThisFor,
                WhatIsIncluded = p.WhatIsIncluded,
                Reviews = details ? ReviewsOf(p.Id) : null,
                ClassList = AllOf(classes, session, abs)
            };
        }

        public bool IsContent(int parentId) =>
            Data.Classes.Any(c => c.ParentID == parentId) || Data.Programs.Any(p => p.Id == parentId);
    }
}
