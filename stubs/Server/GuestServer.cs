// Stand-in for the app's backend: the Guest, Product, Reservation, Store, Notification and Promotion APIs, the CMS and the web site.
//
// IConfiguration URL properties, relative to the server base S (GUESTAPP_SERVER, e.g. http://127.0.0.1:5080, no trailing slash):
//   GuestApiUrl, ProductApiUrl, ReservationApiUrl, StoreApiUrl, NotificationApiUrl = S
//       (the clients append /guest-api/..., /product-api/..., /reservation-api/..., /store-api/..., /notification-api/... themselves)
//   PromotionApiUrl = S/promotion-api        (client appends /promotions...)
//   CmsUrl          = S/cms                  (client appends /banner/...)
//   RegistrationUrl = S/site/register   RegistrationSuccessUrl = S/site/register/success   RegistrationForgotPasswordUrl = S/site/forgot-password
//   RecruitingUrl = S/site/careers   GiftCardUrl = S/site/gift-cards   SocialLinksUrl = S/site/social
//   IxdeliaCardBenefitsUrl = S/site/card/benefits   IxdeliaCardApplyNowUrl = S/site/card/apply   IxdeliaCardAccountSummaryUrl = S/site/card/account
//   IxdeliaUrl = S/site/shop (products at /prd-{id})   KidsUrl = S/site/shop/kids   BoysUrl = S/site/shop/boys   GirlsUrl = S/site/shop/girls
//   PrivacyUrl = S/site/privacy   TermsAndConditionsUrl = S/site/terms   AccessibilityPolicyUrl = S/site/accessibility   DoNotSellUrl = S/site/do-not-sell
//   LoyaltyInfoUrl = S/site/loyalty   LoyaltyTermsUrl = S/site/loyalty/terms
// Test hooks, not called by the app (store teams, push sender, outages): the /admin routes at the end of ContentApi.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GuestMobileApp.Server
{
    public static class GuestServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static async Task<int> Main(string[] args)
        {
            WebApplication app;
            try { app = Build(args); }
            catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }
            await app.StartAsync();
            Console.WriteLine("GuestMobileApp.Server listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
            return 0;
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            var urls = builder.Configuration["urls"] ?? DefaultUrl;
            foreach (var u in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var host = new Uri(u.Replace("*", "any").Replace("+", "any")).Host;
                if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
                    throw new ArgumentException("The server listens on loopback only, not on " + u);
            }
            builder.WebHost.UseUrls(urls);
            var app = builder.Build();
            var db = Db.Load();
            app.Use(async (c, next) =>
            {
                if (HttpMethods.IsPost(c.Request.Method) && string.Equals(c.Request.Query["_method"], "PATCH", StringComparison.OrdinalIgnoreCase))
                    c.Request.Method = "PATCH";
                await db.Gate.WaitAsync();
                try
                {
                    if (db.Deprecated != null && c.Request.Path.Value.Contains("-api/"))
                        await Http.Write(c, 400, new { code = "client.deprecated", message = db.Deprecated, cause = (object)null });
                    else await next();
                }
                catch (ApiError e) when (!c.Response.HasStarted) { await Http.Write(c, e.Status, e.Body); }
                catch (Exception e) when (!c.Response.HasStarted) { await Http.Write(c, 500, Http.Spring(c, 500, e.Message)); }
                finally { db.Gate.Release(); }
            });
            app.UseRouting();
            GuestApi.Map(app, db);
            CatalogApi.Map(app, db);
            ReservationApi.Map(app, db);
            ContentApi.Map(app, db);
            app.MapFallback((RequestDelegate)(c => throw c.Fail(404, "No resource at " + c.Request.Path)));
            return app;
        }

        // Starts a server on url (port 0 picks a free port) and returns its base address, e.g. http://127.0.0.1:41234.
        public static async Task<string> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--urls", url });
            await app.StartAsync();
            return app.Urls.First().TrimEnd('/');
        }
    }

    public sealed class ApiError : Exception
    {
        public readonly int Status;
        public readonly object Body;
        public ApiError(int status, object body, string message) : base(message) { Status = status; Body = body; }
    }

    public static class Http
    {
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static Task Write(HttpContext c, int status, object body)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json";
            return c.Response.WriteAsync(JsonSerializer.Serialize(body, Json));
        }

        public static IResult Ok(object body, int status = 200) => Results.Json(body, Json, "application/json", status);

        public static string Base(this HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

        public static object Spring(HttpContext c, int status, string message) => new
        {
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            status,
            error = ReasonPhrases.GetReasonPhrase(status),
            exception = (string)null,
            message,
            path = c.Request.Path.Value
        };

        public static ApiError Fail(this HttpContext c, int status, string message) => new(status, Spring(c, status, message), message);

        public static ApiError Invalid(string entity, string property, string message, string code = null, object value = null) =>
            Invalid(new[] { Error(entity, property, message, code, value) });

        public static ApiError Invalid(IList<object> errors) =>
            new(400, new { errors }, "Validation failed");

        public static object Error(string entity, string property, string message, string code = null, object value = null) => new
        {
            entity, property, message, code, invalidValue = value?.ToString(), defaultMessage = message, objectName = entity, field = property, rejectedValue = value?.ToString(), bindingFailure = false
        };

        public static string Q(this HttpContext c, string key)
        {
            var v = c.Request.Query[key];
            return v.Count == 0 ? null : v[0];
        }

        // All values of a query key, repeated (k=a&k=b) or comma-joined (k=a,b).
        public static List<string> Qs(this HttpContext c, string key) =>
            c.Request.Query[key].SelectMany(v => (v ?? "").Split(',')).Select(v => v.Trim()).Where(v => v.Length > 0).ToList();

        public static int? QInt(this HttpContext c, string key)
        {
            var v = c.Q(key);
            if (string.IsNullOrWhiteSpace(v)) return null;
            if (!int.TryParse(v, out var i)) throw Invalid("Request", key, $"'{v}' is not a valid number.", "typeMismatch", v);
            return i;
        }

        public static double? QDouble(this HttpContext c, string key) =>
            double.TryParse(c.Q(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;

        public static bool QBool(this HttpContext c, string key) => bool.TryParse(c.Q(key), out var b) && b;

        public static async Task<JsonObject> Body(this HttpContext c)
        {
            var text = await new System.IO.StreamReader(c.Request.Body).ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
            try { return JsonNode.Parse(text) as JsonObject ?? throw new JsonException(); }
            catch (JsonException) { throw c.Fail(400, "Malformed JSON request body."); }
        }

        public static string Str(this JsonObject o, string key) =>
            o[key] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

        public static int? Int(this JsonObject o, string key)
        {
            var s = o.Str(key);
            return s == null ? null : int.TryParse(s, out var i) ? i : throw Invalid(null, key, $"'{s}' is not a valid number.", "typeMismatch", s);
        }

        public static bool? Bool(this JsonObject o, string key) => o[key] is JsonValue v && v.TryGetValue(out bool b) ? b : bool.TryParse(o.Str(key), out var p) ? p : null;

        public static Dictionary<string, object> Links(string self, params (string rel, string href)[] more)
        {
            var links = new Dictionary<string, object> { ["self"] = new { href = self } };
            foreach (var (rel, href) in more) links[rel] = new { href };
            return links;
        }

        // Spring Data REST collection: _embedded is left out when empty (the app's converter cannot read "_embedded":{}).
        public static Dictionary<string, object> Hal(HttpContext c, string rel, IEnumerable<object> items)
        {
            var list = items.ToList();
            var body = new Dictionary<string, object>();
            if (list.Count > 0) body["_embedded"] = new Dictionary<string, object> { [rel] = list };
            body["_links"] = Links(c.Base() + c.Request.Path + c.Request.QueryString);
            return body;
        }

        public static Dictionary<string, object> Paged<T>(HttpContext c, string rel, IList<T> all, Func<T, object> view, int defaultSize = 1000)
        {
            int page = Math.Max(0, c.QInt("page") ?? 0), size = Math.Max(1, c.QInt("size") ?? defaultSize);
            var body = Hal(c, rel, all.Skip(page * size).Take(size).Select(view));
            body["page"] = new { size, totalElements = all.Count, totalPages = (all.Count + size - 1) / size, number = page };
            return body;
        }

        public static bool SortDesc(this HttpContext c, bool byDefault) =>
            c.Qs("sort").Count > 1 ? c.Qs("sort")[1].Equals("desc", StringComparison.OrdinalIgnoreCase) : byDefault;

        public static string Html(string title, string body) =>
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>";

        public static string E(string s) => WebUtility.HtmlEncode(s ?? "");

        public static IResult Page(string title, string body, int status = 200) => Results.Content(Html(title, body), "text/html; charset=utf-8", null, status);
    }
}
