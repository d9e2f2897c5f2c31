// Stand-in for the Promotion API (/promotion-api), the Drupal CMS (/cms), the web site the app opens (/site), the image server (/images),
// and the test hooks (/admin) that play the store teams, the CMS editors and the push sender.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace GuestMobileApp.Server
{
    public static class ContentApi
    {
        const StringComparison I = StringComparison.OrdinalIgnoreCase;
        static readonly byte[] Png = MakePng();

        public static void Map(WebApplication app, Db db)
        {
            app.MapGet("/promotion-api/promotions", (HttpContext c) => Http.Ok(db.Seed.Promotions.Where(p => p.Active).Select(p => PromotionJson(c, p))));

            app.MapGet("/promotion-api/promotions/{id:long}", (HttpContext c, long id) => Detail(db, c, db.Seed.Promotions.FirstOrDefault(p => p.Id == id), id.ToString()));

            app.MapGet("/promotion-api/promotions/search/findByAlias", (HttpContext c) =>
            {
                var alias = (c.Q("alias") ?? "").Trim('/');
                return Detail(db, c, db.Seed.Promotions.FirstOrDefault(p => p.Alias.Trim('/').Equals(alias, I) || p.Alias.Split('/').Last().Equals(alias, I)), alias);
            });

            app.MapGet("/cms/banner/{name}", (HttpContext c, string name) =>
            {
                if (!string.Equals(c.Q("_format"), "json", I)) throw c.Fail(406, "Only ?_format=json is served.");
                if (!db.Seed.Banners.TryGetValue(name, out var b)) throw c.Fail(404, "No banner " + name + ".");
                if (db.Unpublished.Contains(name)) throw c.Fail(403, "Banner " + name + " is not published.");
                var body = new Dictionary<string, object>
                {
                    ["title"] = new[] { new { value = b.Title } },
                    ["field_banner"] = new[] { new { alt = b.Alt, title = b.Title, width = 1177, height = b.Height, url = c.Base() + "/images/cms/" + name + ".png" } }
                };
                if (b.Link != null) body["field_link"] = new[] { new { uri = c.Base() + "/site/" + b.Link, title = b.LinkTitle } };
                return Http.Ok(body);
            });

            // Any image path gets the same 1x1 grey PNG here, where a real image server returns
            // the image stored at that path.
            app.MapGet("/images/{**path}", () => Results.Bytes(Png, "image/png"));

            app.MapGet("/site/register", () => RegisterForm(null, new List<string>()));

            app.MapGet("/site/register/create", (HttpContext c) =>
            {
                string first = c.Q("firstName")?.Trim(), last = c.Q("lastName")?.Trim(), email = c.Q("email")?.Trim(), phone = GuestApi.Digits(c.Q("phone")), password = c.Q("password") ?? "";
                var errors = new List<string>();
                if (string.IsNullOrEmpty(first)) errors.Add("Please enter your first name.");
                if (string.IsNullOrEmpty(last)) errors.Add("Please enter your last name.");
                if (!Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) errors.Add("Please enter a valid email address.");
                else if (db.CustomerByEmail(email) != null) errors.Add("An account already exists for " + email + ".");
                if (password.Length < 8 || !password.Any(char.IsLetter) || !password.Any(char.IsDigit)) errors.Add("Passwords need at least 8 characters, with a letter and a number.");
                if (phone != "" && phone.Length != 10) errors.Add("Enter a 10 digit phone number, or leave it empty.");
                if (errors.Count > 0) return RegisterForm(c, errors);
                db.Customers.Add(new CustomerRec { Id = db.NextId(), EmailAddress = email, Password = password, FirstName = first, LastName = last, Phone = phone == "" ? null : phone });
                return Results.Redirect(c.Base() + "/site/register/success");
            });

            app.MapGet("/site/register/success", () => Http.Page("Account Created", "<p>Your account has been created. Return to the app and log in.</p>"));

            app.MapGet("/site/forgot-password", (HttpContext c) =>
            {
                var email = c.Q("email")?.Trim();
                if (email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    return Http.Page("Reset Password", $"<p>If an account exists for {Http.E(email)}, we have sent instructions to reset your password.</p>");
                return Http.Page("Reset Password", (email != null ? "<p class=\"error\">Please enter a valid email address.</p>" : "")
                    + "<form method=\"get\" action=\"/site/forgot-password\"><label>Email <input name=\"email\"></label> <button type=\"submit\">Send Reset Link</button></form>");
            });

            app.MapGet("/site/promotions/{id:long}", (long id) =>
            {
                var p = db.Seed.Promotions.FirstOrDefault(x => x.Id == id);
                if (p == null) return Http.Page("Promotion Not Found", "<p>We could not find this promotion.</p>", 404);
                return p.Active ? Http.Page(p.Title, $"<p>{Http.E(p.Body)}</p><p>Valid {p.Start:MMMM d} to {p.End:MMMM d}.</p>")
                    : Http.Page(p.Title, "<p>This promotion has ended.</p>", 404);
            });

            app.MapGet("/site/{**path}", (HttpContext c, string path) =>
            {
                path = (path ?? "").Trim('/');
                var m = Regex.Match(path, @"^shop/prd-(\w+)$");
                if (m.Success && db.Product(m.Groups[1].Value) is ProductRec p)
                    return Http.Page(p.Name, $"<p>{Http.E(p.Description)}</p><p>${p.SellPrice / 100m:0.00}</p>");
                if (db.Seed.Pages.TryGetValue(path, out var page))
                    return Http.Page(page[0], $"<p>{Http.E(page[1])}</p>" + (c.Q("instagram") is string ig ? $"<p>Your store on Instagram: @{Http.E(ig)}</p>" : ""));
                return Http.Page("Page Not Found", "<p>There is no page at " + Http.E(c.Request.Path) + ".</p>", 404);
            });

            // Test hooks: what store teams, the push sender and the loyalty service do outside the app.
            app.MapPost("/admin/reservations/{id:int}/status", (HttpContext c, int id) =>
            {
                var r = db.Reservations.FirstOrDefault(x => x.Id == id) ?? throw c.Fail(404, "No reservation " + id + ".");
                var status = c.Q("status");
                if (!ReservationApi.Statuses.Contains(status)) throw Http.Invalid("Reservation", "status", $"'{status}' is not a reservation status.", "status.unknown", status);
                r.Status = status;
                r.StatusUpdated = r.Updated = DateTime.UtcNow;
                if (c.Q("response") != null) r.Response = c.Q("response");
                if (c.QInt("teammateNumber") is int t) r.TeammateNumber = t;
                ReservationApi.StatusChanged(db, c, r);
                return Http.Ok(ReservationApi.Json(c, r));
            });

            app.MapPost("/admin/notifications", (HttpContext c) =>
            {
                var g = db.Guests.GetValueOrDefault(c.Q("guestId") ?? "") ?? throw c.Fail(404, "No guest " + c.Q("guestId") + ".");
                var data = new Dictionary<string, object> { ["category"] = c.Q("category") ?? "promotion" };
                foreach (var k in new[] { "status", "promotionTitle", "promotionPath", "gender" }) if (c.Q(k) != null) data[k] = c.Q(k);
                if (c.QInt("promotionId") is int pid) data["promotionId"] = pid;
                data["images"] = new[] { c.Base() + "/images/notifications/" + data["category"] + ".png" };
                db.Notify(g.Id, c.Q("title") ?? "Ixdelia", c.Q("text") ?? "", data);
                return Http.Ok(new { guestId = g.Id, count = db.Notifications.Count(n => n.GuestId == g.Id) }, 201);
            });

            app.MapPost("/admin/loyalty/outage", (HttpContext c) =>
            {
                db.LoyaltyOutage = c.Q("message") ?? "Ixdelia Rewards is temporarily unavailable. Please try again later.";
                return Http.Ok(new { outage = db.LoyaltyOutage });
            });

            app.MapDelete("/admin/loyalty/outage", () => { db.LoyaltyOutage = null; return Http.Ok(new { outage = (string)null }); });

            app.MapPost("/admin/deprecated", (HttpContext c) =>
            {
                db.Deprecated = c.Q("message") ?? "A new version of the app is available. Please update to continue.";
                return Http.Ok(new { deprecated = db.Deprecated });
            });

            app.MapDelete("/admin/deprecated", () => { db.Deprecated = null; return Http.Ok(new { deprecated = (string)null }); });

            app.MapPost("/admin/banners/{name}/unpublish", (string name) => { db.Unpublished.Add(name); return Http.Ok(new { unpublished = db.Unpublished }); });

            app.MapDelete("/admin/banners/{name}/unpublish", (string name) => { db.Unpublished.Remove(name); return Http.Ok(new { unpublished = db.Unpublished }); });

            app.MapGet("/admin/guests/{gid}", (HttpContext c, string gid) =>
            {
                var g = db.Guests.GetValueOrDefault(gid) ?? throw c.Fail(404, "No guest " + gid + ".");
                return Http.Ok(new
                {
                    id = g.Id, store = g.Store, customerId = g.CustomerId, deviceId = g.DeviceId, deviceToken = db.Devices[g.DeviceId].Token,
                    enabledPreferences = g.Enabled, preferences = g.Prefs, settings = g.Settings.Values.ToDictionary(s => s.Name, s => s.Value),
                    lastLogin = g.LastLogin, unseenNotifications = g.Unseen
                });
            });

            app.MapGet("/admin/customers", () => Http.Ok(db.Customers.Select(cu => new
            {
                id = cu.Id, emailAddress = cu.EmailAddress, firstName = cu.FirstName, lastName = cu.LastName, phone = cu.Phone,
                preferences = cu.Prefs, enrolled = cu.Enrolled, points = cu.Points, tier = cu.Tier
            })));

            app.MapGet("/admin/messages", () => Http.Ok(db.Messages));

            // The customer changes the password on the web site: the app's saved password stops working.
            app.MapPost("/admin/customers/{cid:int}/password", (HttpContext c, int cid) =>
            {
                var cu = db.Customers.FirstOrDefault(x => x.Id == cid) ?? throw c.Fail(404, "No customer " + cid + ".");
                cu.Password = c.Q("value") ?? throw Http.Invalid("Customer", "password", "A password is required.", "password.required");
                return Http.Ok(new { id = cu.Id, emailAddress = cu.EmailAddress });
            });
        }

        static IResult Detail(Db db, HttpContext c, PromotionRec p, string key)
        {
            if (p == null || !p.Active)
                return Http.Ok(new
                {
                    timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), status = 404, error = "Not Found",
                    message = p == null ? "No promotion " + key + "." : "Promotion " + key + " is not running.", path = c.Request.Path.Value,
                    promotion = p == null ? null : PromotionJson(c, p), title = p?.Title ?? "Promotion Not Found",
                    url = c.Base() + "/site/promotions/" + (p?.Id ?? 0)
                }, 404);
            var query = c.Request.Query.ToDictionary(kv => kv.Key, kv => kv.Value);
            query["promotionServiceIds"] = new StringValues(p.ServiceIds.Select(x => x.ToString()).ToArray());
            query.Remove("search");
            c.Request.Query = new QueryCollection(query);
            var store = c.QInt("store") is int s && db.Store(s) != null ? s : (int?)null;
            return Http.Ok(new { promotion = PromotionJson(c, p), url = c.Base() + "/site/promotions/" + p.Id, title = p.Title, products = CatalogApi.PageJson(db, c, store) });
        }

        static object PromotionJson(HttpContext c, PromotionRec p) => new
        {
            id = p.Id, url = c.Base() + "/site/promotions/" + p.Id,
            image = new { alt = p.Title, title = p.ShortName, width = 600, height = 600, url = c.Base() + "/images/promotions/" + p.Id + ".png" },
            title = p.Title, startDate = p.Start.ToString("yyyy-MM-dd"), endDate = p.End.ToString("yyyy-MM-dd"), shortName = p.ShortName,
            path = new { alias = p.Alias }, promotionServiceIds = p.ServiceIds
        };

        static IResult RegisterForm(HttpContext c, List<string> errors)
        {
            string Field(string name, string label, string type = "text") =>
                $"<p><label>{label} <input type=\"{type}\" name=\"{name}\" value=\"{(type == "password" ? "" : Http.E(c?.Q(name)))}\"></label></p>";
            var list = errors.Count == 0 ? "" : "<ul class=\"errors\">" + string.Concat(errors.Select(e => $"<li>{Http.E(e)}</li>")) + "</ul>";
            return Http.Page("Create Account", list + "<form method=\"get\" action=\"/site/register/create\">" + Field("firstName", "First name") + Field("lastName", "Last name")
                + Field("email", "Email", "email") + Field("phone", "Phone (optional)", "tel") + Field("password", "Password", "password")
                + "<p><button type=\"submit\">Create Account</button></p></form>");
        }

        // A 1x1 light grey PNG, built here so that no binary file ships.
        static byte[] MakePng()
        {
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[] { 0, 0xEE, 0xEE, 0xEE });
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                uint crc = 0xFFFFFFFF;
                foreach (var b in td)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
                png.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
                png.Write(td);
                png.Write(BitConverter.GetBytes(~crc).Reverse().ToArray());
            }
            Chunk("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }
    }
}
