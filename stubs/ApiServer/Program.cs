// Stand-in for the app's content API and support-desk servers: the routes the app calls, on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CyleRia.ApiServer
{
    public static class Program
    {
        /// <summary>Runs on http://127.0.0.1:5080; `--urls URL` and `--data FILE` override.</summary>
        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            string dataPath = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--urls=", StringComparison.Ordinal)) url = args[i].Substring(7);
                else if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i].StartsWith("--data=", StringComparison.Ordinal)) dataPath = args[i].Substring(7);
                else if (args[i] == "--data" && i + 1 < args.Length) dataPath = args[++i];
            }

            var app = ApiServerHost.Create(url, dataPath, logRequests: true);
            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("ApiServer listening on " + string.Join(", ", app.Urls)));
            app.Run();
        }
    }

    /// <summary>
    /// Builds the server. Tests: `var app = ApiServerHost.Create("http://127.0.0.1:0"); await app.StartAsync();`
    /// then `app.Urls` holds the bound address; `app.Services.GetRequiredService&lt;ApiStore&gt;()` shows what was posted.
    /// </summary>
    public static class ApiServerHost
    {
        public static WebApplication Create(string url, string dataPath = null) => Create(url, dataPath, false);

        public static WebApplication Create(string url, string dataPath, bool logRequests)
        {
            var baseDir = Path.GetDirectoryName(typeof(ApiServerHost).Assembly.Location) ?? AppContext.BaseDirectory;
            dataPath ??= Path.Combine(baseDir, "data.json");
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(ApiServerHost).Assembly.GetName().Name,
                ContentRootPath = baseDir,
                EnvironmentName = Environments.Production
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            if (logRequests)
            {
                builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
                builder.Logging.SetMinimumLevel(LogLevel.Warning);
                builder.Logging.AddFilter("ApiServer", LogLevel.Information);
            }
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
                o.SerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
            });
            builder.Services.AddSingleton(new ApiStore(dataPath));

            var app = builder.Build();
            var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("ApiServer");
            app.Use(async (ctx, next) =>
            {
                await next();
                log.LogInformation("{Method} {Path}{Query} -> {Status}", ctx.Request.Method, ctx.Request.Path, ctx.Request.QueryString, ctx.Response.StatusCode);
            });
            Routes.Map(app, app.Services.GetRequiredService<ApiStore>());
            return app;
        }
    }

    internal static class Routes
    {
        private static IResult Text(int status, string text) => Results.Text(text, "text/plain", Encoding.UTF8, status);
        private static IResult Unauthorized() => Text(401, "Access token is missing, unknown or expired");
        private static IResult NeedsUser() => Text(403, "This needs a user login");
        private static IResult JsonNull() => Results.Content("null", "application/json");

        private static async Task<T> Body<T>(HttpRequest request) where T : class
        {
            try
            {
                return await JsonSerializer.DeserializeAsync<T>(request.Body, ApiStore.Json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>Makes the data's server-relative addresses (/media/...) absolute for the caller's host.</summary>
        private static Func<string, string> Abs(HttpRequest request)
        {
            var root = $"{request.Scheme}://{request.Host}{request.PathBase}";
            return value => value != null && value.StartsWith("/", StringComparison.Ordinal) ? root + value : value;
        }

        public static void Map(WebApplication app, ApiStore store)
        {
            var data = store.Data;

            // Runs the handler under the store's lock with the session of the AccessToken query
            // value (either casing); no valid token gives 401, which makes the app renew it.
            IResult Authed(HttpContext ctx, bool userOnly, Func<Session, IResult> handler)
            {
                lock (store.Lock)
                {
                    var session = store.Authenticate(ctx.Request.Query["AccessToken"].ToString());
                    if (session == null) return Unauthorized();
                    if (userOnly && session.User == null) return NeedsUser();
                    return handler(session);
                }
            }

            bool PublicTokenOk(HttpContext ctx) =>
                string.IsNullOrEmpty(data.PublicAccessToken) || ctx.Request.Query["AccessToken"].ToString() == data.PublicAccessToken;

            // ---- base ----
            app.MapGet("/api/Utility", () => Results.Ok());

            app.MapGet("/api/Filters", (HttpContext ctx) => Authed(ctx, false, s => Results.Json(data.Filters)));

            app.MapGet("/api/Page", (HttpContext ctx, string pageName) => Authed(ctx, false, s =>
            {
                var page = data.Pages.FirstOrDefault(p => string.Equals(p.PageName, pageName, StringComparison.OrdinalIgnoreCase));
                if (page == null) return Text(404, "No page named " + pageName);
                var abs = Abs(ctx.Request);
                return Results.Json(new
                {
                    PageClassListings = page.ClassSections.Select(sec =>
                    {
                        var found = store.Query(new ClassFiltersApiModel
                        {
                            IncludeAudio = sec.FilterIncludeAudio,
                            IncludeVideo = sec.FilterIncludeVideo,
                            IncludeAudioWithSlides = sec.FilterIncludeAudioWithSlides,
                            SortType = sec.SortType
                        }, s);
                        return new
                        {
                            sec.CategoryId,
                            sec.CategoryTitle,
                            ClassList = store.Page(found, 0, sec.Count > 0 ? sec.Count : 6, s, abs),
                            sec.FilterIncludeAudio,
                            sec.FilterIncludeVideo,
                            sec.FilterIncludeAudioWithSlides
                        };
                    }).ToList(),
                    PageProgramListings = page.ProgramSections.Select(sec => new
                    {
                        sec.CategoryId,
                        sec.CategoryTitle,
                        ProgramList = new
                        {
                            ProgramListItems = sec.ProgramIds.Select(id => data.Programs.FirstOrDefault(p => p.Id == id))
                                .Where(p => p != null).Select(p => store.ToApi(p, s, abs, false)).ToList()
                        }
                    }).ToList()
                });
            }));

            // ---- classes ----
            app.MapPost("/api/Classes", async (HttpContext ctx, int? pageNum, int? numPerPage) =>
            {
                var filter = await Body<ClassFiltersApiModel>(ctx.Request) ?? new ClassFiltersApiModel();
                return Authed(ctx, false, s => Results.Json(store.Page(store.Query(filter, s), pageNum ?? 0, numPerPage ?? 20, s, Abs(ctx.Request))));
            });

            app.MapGet("/api/Class/{id:int}", (HttpContext ctx, int id) => Authed(ctx, false, s =>
            {
                var c = data.Classes.FirstOrDefault(x => x.ID == id);
                return c == null ? Text(404, $"Class {id} not found") : Results.Json(store.ToApi(c, s, Abs(ctx.Request), true));
            }));

            app.MapPost("/api/Favorite", async (HttpContext ctx) =>
            {
                var body = await Body<List<FavoriteApiModel>>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    if (body == null) return Text(400, "A list of favorites is required");
                    var unknown = body.FirstOrDefault(f => !data.Classes.Any(c => c.ParentID == f.ParentId));
                    if (unknown != null) return Text(400, $"No class with ParentId {unknown.ParentId}");
                    if (!store.Favorites.TryGetValue(s.User.Username, out var favs))
                    {
                        store.Favorites[s.User.Username] = favs = new HashSet<int>();
                    }
                    foreach (var f in body)
                    {
                        if (f.IsFavorite) favs.Add(f.ParentId); else favs.Remove(f.ParentId);
                    }
                    return Results.Ok();
                });
            });

            app.MapPost("/api/MyNotesPost", async (HttpContext ctx) =>
            {
                var body = await Body<NotesBody>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    if (body == null || !data.Classes.Any(c => c.ParentID == body.ParentId)) return Text(400, "Notes need the ParentId of a class");
                    if (!store.Notes.TryGetValue(s.User.Username, out var notes))
                    {
                        store.Notes[s.User.Username] = notes = new Dictionary<int, string>();
                    }
                    if (string.IsNullOrEmpty(body.Notes)) notes.Remove(body.ParentId); else notes[body.ParentId] = body.Notes;
                    return Results.Ok();
                });
            });

            app.MapPost("/api/Review", async (HttpContext ctx) =>
            {
                var body = await Body<Review>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    if (body == null || !store.IsContent(body.ParentID)) return Text(400, "A review needs the ParentID of a class or program");
                    if (body.Rating < 1 || body.Rating > 5) return Text(400, "Rating must be from 1 to 5");
                    data.Reviews.Add(new Review
                    {
                        ReviewID = data.Reviews.Select(r => r.ReviewID).DefaultIfEmpty(0).Max() + 1,
                        ParentID = body.ParentID,
                        Rating = body.Rating,
                        ReviewText = body.ReviewText ?? string.Empty,
                        DisplayName = string.IsNullOrWhiteSpace(s.User.DisplayName) ? s.User.Username : s.User.DisplayName,
                        CreateDate = DateTime.UtcNow
                    });
                    return Results.Ok();
                });
            });

            app.MapPost("/api/ReviewComment", async (HttpContext ctx) =>
            {
                var body = await Body<ReviewComment>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    var review = body == null ? null : data.Reviews.FirstOrDefault(r => r.ReviewID == body.ReviewID);
                    if (review == null) return Text(400, "A comment needs the ReviewID of a review");
                    if (string.IsNullOrWhiteSpace(body.CommentText)) return Text(400, "A comment needs text");
                    review.ReviewComments.Add(new ReviewComment
                    {
                        ReviewID = review.ReviewID,
                        ParentID = review.ParentID,
                        CommentText = body.CommentText,
                        DisplayName = string.IsNullOrWhiteSpace(s.User.DisplayName) ? s.User.Username : s.User.DisplayName,
                        CreateDateTime = DateTime.UtcNow
                    });
                    return Results.Ok();
                });
            });

            app.MapPost("/api/MediaLog/{classId:int}", (HttpContext ctx, int classId, string mediaType) => Authed(ctx, false, s =>
            {
                if (!data.Classes.Any(c => c.ID == classId)) return Text(404, $"Class {classId} not found");
                if (mediaType != "Stream" && mediaType != "Download") return Text(400, "mediaType must be Stream or Download");
                store.MediaLogs.Add(new MediaLogRecord
                {
                    ClassId = classId, MediaType = mediaType, Username = s.User?.Username, DeviceId = s.Device?.DeviceId, At = DateTime.UtcNow
                });
                return Results.Ok();
            }));

            // ---- programs ----
            app.MapGet("/api/ProgramCategories", (HttpContext ctx) => Authed(ctx, false, s => Results.Json(data.ProgramCategories)));

            app.MapGet("/api/Programs", (HttpContext ctx, int? programCatId) => Authed(ctx, false, s =>
            {
                var abs = Abs(ctx.Request);
                var programs = data.Programs.Where(p => programCatId == null || p.CategoryID == programCatId);
                return Results.Json(new { ProgramListItems = programs.Select(p => store.ToApi(p, s, abs, false)).ToList() });
            }));

            app.MapGet("/api/Program/{id:int}", (HttpContext ctx, int id) => Authed(ctx, false, s =>
            {
                var p = data.Programs.FirstOrDefault(x => x.Id == id);
                return p == null ? Text(404, $"Program {id} not found") : Results.Json(store.ToApi(p, s, Abs(ctx.Request), true));
            }));

            app.MapGet("/api/ProgramClasses/{id:int}", (HttpContext ctx, int id) => Authed(ctx, false, s =>
            {
                var p = data.Programs.FirstOrDefault(x => x.Id == id);
                if (p == null) return Text(404, $"Program {id} not found");
                return Results.Json(store.AllOf(p.ClassIds.Select(cid => data.Classes.FirstOrDefault(c => c.ID == cid)).Where(c => c != null), s, Abs(ctx.Request)));
            }));

            app.MapPost("/api/Challenge/{programId:int}", (HttpContext ctx, int programId, string email) => Authed(ctx, false, s =>
            {
                var p = data.Programs.FirstOrDefault(x => x.Id == programId);
                if (p == null) return Text(404, $"Program {programId} not found");
                if (!p.IsDailyChallenge) return Text(400, "This program has no daily emails");
                if (!ApiStore.IsEmail(email)) return Text(400, "Email is invalid");
                if (!store.ChallengeSignups.Any(c => c.ProgramId == programId && string.Equals(c.Email, email.Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    store.ChallengeSignups.Add(new ChallengeSignup { ProgramId = programId, Email = email.Trim(), Username = s.User?.Username, At = DateTime.UtcNow });
                }
                return Results.Ok();
            }));

            // ---- devices and sessions ----
            app.MapPost("/api/Device", async (HttpContext ctx) =>
            {
                var body = await Body<DeviceBody>(ctx.Request);
                lock (store.Lock)
                {
                    if (!PublicTokenOk(ctx)) return Unauthorized();
                    if (body == null || string.IsNullOrWhiteSpace(body.DeviceId) || string.IsNullOrWhiteSpace(body.DeviceType))
                        return Text(400, "deviceType and deviceId are required");
                    var device = store.FindDevice(body.DeviceType, body.DeviceId);
                    if (device == null)
                    {
                        device = new DeviceRecord { DeviceType = body.DeviceType, DeviceId = body.DeviceId, Registered = DateTime.UtcNow };
                        data.Devices.Add(device);
                    }
                    // Registering again updates the details but keeps the first date: no new trial.
                    device.DeviceInfo = body.DeviceInfo;
                    device.OsVersion = body.OsVersion;
                    // The app compares the raw body with Success, so no JSON quotes.
                    return Text(200, "Success");
                }
            });

            app.MapGet("/api/Device", (HttpContext ctx, string deviceType, string deviceId) =>
            {
                lock (store.Lock)
                {
                    if (!PublicTokenOk(ctx)) return Unauthorized();
                    var d = store.FindDevice(deviceType, deviceId);
                    return d == null ? JsonNull() : Results.Json(d);
                }
            });

            // Name=!DEVICE! logs the device in; otherwise Name/Part are a user's name and password.
            // A token comes back as a JSON string; an unknown device gets the raw text
            // "Device Not Registered" and wrong credentials an empty string (the app reads both as failure).
            app.MapGet("/api/Provide", (HttpContext ctx, string name, string part, string deviceType, string deviceId) =>
            {
                lock (store.Lock)
                {
                    if (!PublicTokenOk(ctx)) return Unauthorized();
                    var device = store.FindDevice(deviceType, deviceId);
                    if (name == "!DEVICE!")
                    {
                        return device == null ? Text(200, "Device Not Registered") : Results.Json(store.Issue(device, null).Token);
                    }
                    var user = store.FindUser(name);
                    if (user == null || user.Password != part) return Results.Json(string.Empty);
                    device ??= new DeviceRecord { DeviceType = deviceType, DeviceId = deviceId, Registered = DateTime.UtcNow };
                    return Results.Json(store.Issue(device, user).Token);
                }
            });

            app.MapGet("/api/AccessMode", (HttpContext ctx) => Authed(ctx, false, s =>
            {
                var (mode, days) = store.AccessFor(s);
                return Results.Json(new { AccessMode = mode, TrialDaysRemaining = days });
            }));

            // ---- users ----
            app.MapPost("/api/Register", async (HttpContext ctx) =>
            {
                var body = await Body<UserApiModel>(ctx.Request);
                return Authed(ctx, false, s =>
                {
                    if (body == null || string.IsNullOrWhiteSpace(body.Username) || string.IsNullOrEmpty(body.Password))
                        return Text(400, "Username and Password are required");
                    if (!ApiStore.IsEmail(body.Email)) return Text(400, "Email is invalid");
                    // ApiService turns exactly this body into "This username is already used".
                    if (store.FindUser(body.Username) != null) return Text(400, "DuplicateUserName");
                    data.Users.Add(new UserRecord
                    {
                        Username = body.Username.Trim(),
                        Password = body.Password,
                        DisplayName = body.DisplayName,
                        Email = body.Email.Trim(),
                        FirstName = body.FirstName,
                        LastName = body.LastName,
                        Registered = DateTime.UtcNow
                    });
                    return Results.Ok();
                });
            });

            // A device session has no user: null, as the app expects.
            app.MapGet("/api/User", (HttpContext ctx) => Authed(ctx, false, s => s.User == null ? JsonNull() : Results.Json(new UserApiModel
            {
                Username = s.User.Username,
                DisplayName = s.User.DisplayName,
                Email = s.User.Email,
                FirstName = s.User.FirstName,
                LastName = s.User.LastName
            })));

            app.MapPut("/api/User", async (HttpContext ctx) =>
            {
                var body = await Body<UserApiModel>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    if (body == null) return Text(400, "A user is required");
                    if (new[] { body.DisplayName, body.FirstName, body.LastName }.Any(string.IsNullOrWhiteSpace)) return Text(400, "All fields must be filled");
                    if (!ApiStore.IsEmail(body.Email)) return Text(400, "Email is invalid");
                    // The user name stays; the password has its own route.
                    s.User.DisplayName = body.DisplayName;
                    s.User.Email = body.Email.Trim();
                    s.User.FirstName = body.FirstName;
                    s.User.LastName = body.LastName;
                    return Results.Ok();
                });
            });

            app.MapPut("/api/Password", (HttpContext ctx, string oldPassword, string newPassword) => Authed(ctx, true, s =>
            {
                if (s.User.Password != oldPassword) return Text(400, "Current Password is incorrect");
                if (string.IsNullOrEmpty(newPassword)) return Text(400, "The new password is empty");
                s.User.Password = newPassword;
                return Results.Ok();
            }));

            // ---- subscriptions ----
            app.MapGet("/api/Subscription", (HttpContext ctx) => Authed(ctx, true, s =>
            {
                if (!store.Subscriptions.TryGetValue(s.User.Username, out var sub)) return JsonNull();
                var active = sub.NextDue > DateTime.UtcNow;
                return Results.Json(new SubscriptionInfoApiModel
                {
                    StoreSubscriptionPayType = sub.Info.StoreSubscriptionPayType,
                    StoreSubscriptionId = sub.Info.StoreSubscriptionId,
                    StoreSubscriptionToken = sub.Info.StoreSubscriptionToken,
                    SubscriptionName = sub.Info.SubscriptionName,
                    SubscriptionStatusMessage = active ? "Active" : "Expired",
                    NextSubcriptionPaymentDueDate = sub.NextDue
                });
            }));

            app.MapPost("/api/Subscription", async (HttpContext ctx) =>
            {
                var body = await Body<SubscriptionInfoApiModel>(ctx.Request);
                return Authed(ctx, true, s =>
                {
                    var offer = body == null ? null : data.SubscriptionOffers.FirstOrDefault(o => o.StoreSubscriptionId == body.StoreSubscriptionId);
                    if (offer == null) return Text(400, "Unknown StoreSubscriptionId");
                    if (string.IsNullOrEmpty(body.StoreSubscriptionToken)) return Text(400, "A purchase token is required");
                    var now = DateTime.UtcNow;
                    store.Subscriptions[s.User.Username] = new SubscriptionRecord
                    {
                        Info = new SubscriptionInfoApiModel
                        {
                            StoreSubscriptionPayType = body.StoreSubscriptionPayType,
                            StoreSubscriptionId = offer.StoreSubscriptionId,
                            StoreSubscriptionToken = body.StoreSubscriptionToken,
                            SubscriptionName = offer.SubscriptionName
                        },
                        Started = now,
                        NextDue = now.AddMonths(Math.Max(1, offer.Months))
                    };
                    return Results.Ok();
                });
            });

            app.MapGet("/api/SubscriptionOffers", (HttpContext ctx) => Authed(ctx, false, s => Results.Json(new
            {
                SubscriptionOfferList = data.SubscriptionOffers.Select(o => new
                {
                    o.StoreSubscriptionId, o.DisplayDiscountDesc, o.Price, o.IntroductoryPrice, o.UsesIntroductory
                }).ToList()
            })));

            // ---- support desk (any Basic/Bearer Authorization header is accepted) ----
            app.MapPost("/api/v2/uploads.json", async (HttpContext ctx, string filename, string token) =>
            {
                string name = filename;
                byte[] bytes;
                if (ctx.Request.HasFormContentType)
                {
                    var form = await ctx.Request.ReadFormAsync();
                    var file = form.Files.FirstOrDefault();
                    if (file == null) return Text(422, "No file in the upload");
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    bytes = ms.ToArray();
                    name ??= file.FileName;
                }
                else
                {
                    using var ms = new MemoryStream();
                    await ctx.Request.Body.CopyToAsync(ms);
                    bytes = ms.ToArray();
                }
                lock (store.Lock)
                {
                    if (string.IsNullOrWhiteSpace(name)) return Text(422, "filename is required");
                    if (!string.IsNullOrEmpty(token) && !store.Uploads.Any(u => u.Token == token)) return Text(404, "Unknown upload token");
                    token = string.IsNullOrEmpty(token) ? Guid.NewGuid().ToString("N") : token;
                    store.Uploads.Add(new UploadRecord { Token = token, FileName = name, Bytes = bytes });
                    return Results.Json(new { upload = new { token, attachment = new { file_name = name, size = bytes.Length } } }, statusCode: 201);
                }
            });

            app.MapPost("/api/v2/tickets.json", async (HttpContext ctx) =>
            {
                var body = await Body<TicketApiModel>(ctx.Request);
                lock (store.Lock)
                {
                    var t = body?.ticket;
                    if (t == null || string.IsNullOrWhiteSpace(t.comment?.body)) return Text(422, "ticket.comment.body is required");
                    if (!ApiStore.IsEmail(t.requester?.email)) return Text(422, "ticket.requester.email is invalid");
                    var missing = t.comment.uploads?.FirstOrDefault(u => !store.Uploads.Any(x => x.Token == u));
                    if (missing != null) return Text(422, "Unknown upload token " + missing);
                    t.id = store.Tickets.Count + 1;
                    t.created_at = DateTime.UtcNow;
                    t.authorization = ctx.Request.Headers.Authorization.ToString();
                    store.Tickets.Add(t);
                    return Results.Json(new { ticket = new { t.id, t.subject, status = "new", t.created_at } }, statusCode: 201);
                }
            });

            // ---- media and images ----
            app.MapMethods("/media/{**path}", new[] { "GET", "HEAD" }, (string path) => Media.Serve(store, path, false));
            app.MapMethods("/api-images/{**path}", new[] { "GET", "HEAD" }, (string path) => Media.Serve(store, path, true));
        }
    }
}
