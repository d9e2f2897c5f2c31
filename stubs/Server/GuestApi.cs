// Stand-in for the Guest API (/guest-api): guests, customers, sign-in, preferences, settings, favourites, loyalty, contact us.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GuestMobileApp.Server
{
    public static class Auth
    {
        // The guest named by x-api-username whose secret token is x-api-key.
        public static GuestRec Guest(this Db db, HttpContext c, string gid = null)
        {
            var id = c.Request.Headers["x-api-username"].ToString();
            if (id == "" || !db.Guests.TryGetValue(id, out var g) || g.Token != c.Request.Headers["x-api-key"].ToString())
                throw c.Fail(403, "Invalid guest credentials.");
            if (gid != null && gid != g.Id) throw c.Fail(403, "Access denied to guest " + gid + ".");
            return g;
        }

        // The customer of x-api-customer / x-api-password, or null when those headers are absent.
        public static CustomerRec Customer(this Db db, HttpContext c)
        {
            var email = c.Request.Headers["x-api-customer"].ToString();
            if (email == "") return null;
            var cu = db.CustomerByEmail(email);
            if (cu == null || cu.Password != c.Request.Headers["x-api-password"].ToString()) throw c.Fail(403, "Invalid username or password.");
            return cu;
        }

        // The guest, and the customer it is signed in as when the customer headers are sent.
        public static (GuestRec, CustomerRec) Caller(this Db db, HttpContext c, string gid = null)
        {
            var g = db.Guest(c, gid);
            var cu = db.Customer(c);
            if (cu != null && g.CustomerId != cu.Id) throw c.Fail(403, "This guest is not signed in as " + cu.EmailAddress + ".");
            return (g, cu);
        }

        public static (GuestRec, CustomerRec) SignedIn(this Db db, HttpContext c, int cid)
        {
            var (g, cu) = db.Caller(c);
            if (cu == null || cu.Id != cid) throw c.Fail(403, "Access denied to customer " + cid + ".");
            return (g, cu);
        }
    }

    public static class GuestApi
    {
        const string P = "/guest-api";

        public static void Map(WebApplication app, Db db)
        {
            app.MapPost(P + "/guests", async (HttpContext c) =>
            {
                var body = await c.Body();
                var token = body.Str("secretToken");
                if (string.IsNullOrWhiteSpace(token) || token.Length < 16)
                    throw Http.Invalid("Guest", "secretToken", "A secret token of at least 16 characters is required.", "secretToken.invalid", token);
                var g = new GuestRec { Id = Guid.NewGuid().ToString("N"), Token = token, LastLogin = body.Str("lastLogin"), DeviceId = db.NextId() };
                db.Devices[g.DeviceId] = new DeviceRec { Id = g.DeviceId, GuestId = g.Id };
                db.Guests[g.Id] = g;
                return Http.Ok(GuestJson(db, c, g), 201);
            });

            app.MapMethods(P + "/guests/{gid}", new[] { "PATCH" }, async (HttpContext c, string gid) =>
            {
                var (g, _) = db.Caller(c, gid);
                var body = await c.Body();
                if (body.ContainsKey("store"))
                {
                    var store = body.Int("store");
                    if (store != null && db.Store(store) == null) throw Http.Invalid("Guest", "store", $"Store {store} does not exist.", "store.unknown", store);
                    g.Store = store;
                }
                if (body["enabledPreferences"] is JsonArray uris)
                {
                    var names = uris.Select(u => u?.ToString().TrimEnd('/').Split('/').Last()).ToList();
                    foreach (var n in names) Type(db, n, "enabledPreferences");
                    g.Enabled = names.Distinct().ToList();
                }
                if (body.ContainsKey("lastLogin")) g.LastLogin = body.Str("lastLogin");
                if (body.ContainsKey("unseenNotifications")) g.Unseen = body.Int("unseenNotifications") ?? 0;
                if (body.ContainsKey("firstName")) g.FirstName = body.Str("firstName");
                if (body.ContainsKey("lastName")) g.LastName = body.Str("lastName");
                if (body.ContainsKey("phone")) g.Phone = body.Str("phone");
                return Http.Ok(GuestJson(db, c, g));
            });

            app.MapGet(P + "/guests/{gid}/preferences", (HttpContext c, string gid) =>
                Http.Ok(Http.Hal(c, "preferences", PrefsJson(db, c, db.Caller(c, gid).Item1.Prefs))));

            app.MapGet(P + "/guests/{gid}/enabledPreferences", (HttpContext c, string gid) =>
                Http.Ok(EnabledJson(db, c, db.Caller(c, gid).Item1)));

            app.MapPost(P + "/guests/{gid}/setPreference", (HttpContext c, string gid) =>
            {
                var g = db.Caller(c, gid).Item1;
                SetPref(db, g.Prefs, c.Q("name"), c.Qs("value"));
                return Http.Ok(Http.Hal(c, "preferences", PrefsJson(db, c, g.Prefs)));
            });

            foreach (var enable in new[] { true, false })
                app.MapPost(P + "/guests/{gid}/" + (enable ? "enable" : "disable") + "Preferences", (HttpContext c, string gid) =>
                {
                    var g = db.Caller(c, gid).Item1;
                    var names = c.Qs("name");
                    foreach (var n in names) Type(db, n, "name");
                    g.Enabled = enable ? g.Enabled.Union(names).ToList() : g.Enabled.Except(names).ToList();
                    return Http.Ok(EnabledJson(db, c, g));
                });

            app.MapPost(P + "/guests/{gid}/login", (HttpContext c, string gid) =>
            {
                var g = db.Guest(c, gid);
                if (c.Request.Headers["x-api-customer"].ToString() == "" || c.Request.Headers["x-api-password"].ToString() == "")
                    throw Http.Invalid("Customer", "emailAddress", "Email and password are required.", "credentials.required");
                var cu = db.Customer(c);
                g.CustomerId = cu.Id;
                cu.LastLogin = DateTime.UtcNow;
                foreach (var f in db.Favorites.Where(f => f.GuestId == g.Id && f.CustomerId == null).ToList())
                    if (db.Favorites.Any(o => o.CustomerId == cu.Id && o.ProductId == f.ProductId && o.Sku6 == f.Sku6 && o.Sku10 == f.Sku10 && o.Store == f.Store))
                        db.Favorites.Remove(f);
                    else f.CustomerId = cu.Id;
                foreach (var r in db.Reservations.Where(r => r.GuestId == g.Id && r.CustomerId == null)) r.CustomerId = cu.Id;
                return Http.Ok(GuestJson(db, c, g));
            });

            app.MapPost(P + "/guests/{gid}/logout", (HttpContext c, string gid) =>
            {
                var g = db.Guest(c, gid);
                g.CustomerId = null;
                return Http.Ok(new { id = g.Id, signedOut = true });
            });

            app.MapPost(P + "/guests/{gid}/setSetting", (HttpContext c, string gid) =>
            {
                var g = db.Caller(c, gid).Item1;
                var name = c.Q("name");
                if (string.IsNullOrWhiteSpace(name)) throw Http.Invalid("Setting", "name", "A setting name is required.", "name.required");
                if (!g.Settings.TryGetValue(name, out var s)) g.Settings[name] = s = new SettingRec { Id = db.NextId(), Name = name };
                s.Value = c.Q("value");
                return Http.Ok(SettingJson(c, s));
            });

            app.MapGet(P + "/settings/search/findByGuestIdAndName", (HttpContext c) =>
            {
                var g = db.Caller(c, c.Q("guestId") ?? "").Item1;
                return g.Settings.TryGetValue(c.Q("name") ?? "", out var s) ? Http.Ok(SettingJson(c, s)) : throw c.Fail(404, "No setting " + c.Q("name") + ".");
            });

            // Block bodies: an async expression lambda would bind to RequestDelegate and drop the result.
            app.MapPost(P + "/contactus", async (HttpContext c) => { return Message(db, await c.Body(), "contactus",
                ("firstName", "Please enter your first name."), ("lastName", "Please enter your last name."),
                ("emailAddress", "Please enter a valid email address."), ("message", "Please enter a message.")); });

            app.MapPost(P + "/feedback", async (HttpContext c) => { return Message(db, await c.Body(), "feedback",
                ("emailAddress", "Please enter a valid email address."), ("feedback", "Please enter your feedback.")); });

            app.MapGet(P + "/customers/{cid:int}", (HttpContext c, int cid) => Http.Ok(CustomerJson(db, c, db.SignedIn(c, cid).Item2)));

            app.MapMethods(P + "/customers/{cid:int}", new[] { "PATCH" }, async (HttpContext c, int cid) =>
            {
                var cu = db.SignedIn(c, cid).Item2;
                var body = await c.Body();
                var errors = new List<object>();
                if (body.ContainsKey("firstName") && string.IsNullOrWhiteSpace(body.Str("firstName")))
                    errors.Add(Http.Error("Customer", "firstName", "Please enter your first name.", "firstName.required"));
                if (body.ContainsKey("lastName") && string.IsNullOrWhiteSpace(body.Str("lastName")))
                    errors.Add(Http.Error("Customer", "lastName", "Please enter your last name.", "lastName.required"));
                if (body.ContainsKey("phone") && Digits(body.Str("phone")).Length != 10)
                    errors.Add(Http.Error("Customer", "phone", "Enter a 10 digit number.", "phone.invalid", body.Str("phone")));
                if (errors.Count > 0) throw Http.Invalid(errors);
                if (body.ContainsKey("firstName")) cu.FirstName = body.Str("firstName").Trim();
                if (body.ContainsKey("lastName")) cu.LastName = body.Str("lastName").Trim();
                if (body.ContainsKey("phone")) cu.Phone = Digits(body.Str("phone"));
                return Http.Ok(CustomerJson(db, c, cu));
            });

            app.MapGet(P + "/customers/{cid:int}/preferences", (HttpContext c, int cid) =>
                Http.Ok(Http.Hal(c, "preferences", PrefsJson(db, c, db.SignedIn(c, cid).Item2.Prefs))));

            app.MapPost(P + "/customers/{cid:int}/setPreference", (HttpContext c, int cid) =>
            {
                var cu = db.SignedIn(c, cid).Item2;
                SetPref(db, cu.Prefs, c.Q("name"), c.Qs("value"));
                return Http.Ok(Http.Hal(c, "preferences", PrefsJson(db, c, cu.Prefs)));
            });

            app.MapPost(P + "/customers/{cid:int}/setPreferences", (HttpContext c, int cid) =>
            {
                var cu = db.SignedIn(c, cid).Item2;
                var keys = c.Request.Query.Keys.Where(k => k != "projection" && k != "_method").ToList();
                foreach (var k in keys) Type(db, k, k);
                foreach (var k in keys) SetPref(db, cu.Prefs, k, c.Qs(k));
                return Http.Ok(Http.Hal(c, "preferences", PrefsJson(db, c, cu.Prefs)));
            });

            app.MapGet(P + "/loyalty/info", () => Http.Ok(new { rewardsDescription = db.Seed.LoyaltyInfo }));

            app.MapGet(P + "/customers/{cid:int}/loyalty", (HttpContext c, int cid) => Http.Ok(Loyalty(db.SignedIn(c, cid).Item2)));

            app.MapPost(P + "/customers/{cid:int}/loyalty/enroll", async (HttpContext c, int cid) =>
            {
                var cu = db.SignedIn(c, cid).Item2;
                if (db.LoyaltyOutage != null) throw c.Fail(503, db.LoyaltyOutage);
                var phone = (await c.Body()).Str("phone");
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    if (Digits(phone).Length != 10) throw Http.Invalid("Customer", "phone", "Enter a 10 digit number.", "phone.invalid", phone);
                    cu.Phone = Digits(phone);
                }
                if (string.IsNullOrWhiteSpace(cu.Phone))
                    throw Http.Invalid("Customer", "phone", "A phone number is required to join Ixdelia Rewards.", "phone.required");
                if (!cu.Enrolled) { cu.Enrolled = true; cu.Tier = "MEMBER"; cu.Points = 100; }
                return Http.Ok(Loyalty(cu));
            });

            app.MapPost(P + "/customers/{cid:int}/loyalty/unenroll", (HttpContext c, int cid) =>
            {
                var cu = db.SignedIn(c, cid).Item2;
                cu.Enrolled = false;
                cu.Points = 0;
                cu.Tier = null;
                return Http.Ok(Loyalty(cu));
            });

            app.MapPost(P + "/favorites", async (HttpContext c) =>
            {
                var (g, cu) = db.Caller(c);
                var body = await c.Body();
                var f = new FavoriteRec { ProductId = body.Str("productId"), Sku6 = body.Str("sku6"), Sku10 = body.Str("sku10"), Store = body.Int("store") ?? 0 };
                var customer = body.Str("customer");
                var guest = body.Str("guest");
                if (customer != null)
                {
                    if (cu == null || customer.TrimEnd('/').Split('/').Last() != cu.Id.ToString()) throw c.Fail(403, "Access denied to " + customer + ".");
                    f.CustomerId = cu.Id;
                }
                else if (guest != null)
                {
                    if (guest.TrimEnd('/').Split('/').Last() != g.Id) throw c.Fail(403, "Access denied to " + guest + ".");
                }
                else throw Http.Invalid("Favorite", "guest", "A favorite needs a guest or a customer.", "owner.required");
                f.GuestId = g.Id;
                var p = db.Product(f.ProductId) ?? throw Http.Invalid("Favorite", "productId", $"Product {f.ProductId} does not exist.", "productId.unknown", f.ProductId);
                if (db.Store(f.Store) == null) throw Http.Invalid("Favorite", "store", $"Store {f.Store} does not exist.", "store.unknown", f.Store);
                if (!p.Skus.Any(s => s.Sku6 == f.Sku6)) throw Http.Invalid("Favorite", "sku6", $"{f.Sku6} is not a colour of product {p.Id}.", "sku6.unknown", f.Sku6);
                if (f.Sku10 != null && !p.Skus.Any(s => s.Sku10 == f.Sku10 && s.Sku6 == f.Sku6))
                    throw Http.Invalid("Favorite", "sku10", $"{f.Sku10} is not a size of {f.Sku6}.", "sku10.unknown", f.Sku10);
                var same = db.Favorites.FirstOrDefault(o => o.CustomerId == f.CustomerId && (f.CustomerId != null || o.GuestId == g.Id)
                    && o.ProductId == f.ProductId && o.Sku6 == f.Sku6 && o.Sku10 == f.Sku10 && o.Store == f.Store);
                if (same != null) return Http.Ok(FavoriteJson(c, same));
                f.Id = db.NextId();
                f.Created = DateTime.UtcNow;
                db.Favorites.Add(f);
                return Http.Ok(FavoriteJson(c, f), 201);
            });

            app.MapGet(P + "/favorites/{id:int}", (HttpContext c, int id) => Http.Ok(FavoriteJson(c, OwnFavorite(db, c, id))));

            app.MapDelete(P + "/favorites/{id:int}", (HttpContext c, int id) =>
            {
                db.Favorites.Remove(OwnFavorite(db, c, id));
                return Results.NoContent();
            });

            var favoriteSearches = new[] { "findByCustomerId", "findByGuestId", "findAllByCustomerIdAndStore", "findAllByGuestIdAndStore",
                "findAllByCustomerIdAndStoreAndProductId", "findAllByGuestIdAndStoreAndProductId" };
            app.MapGet(P + "/favorites/search/{query}", (HttpContext c, string query) =>
            {
                if (!favoriteSearches.Contains(query)) throw c.Fail(404, "No search " + query + ".");
                var (g, cu) = db.Caller(c);
                IEnumerable<FavoriteRec> found;
                if (query.Contains("CustomerId"))
                {
                    var id = c.QInt("customerId");
                    if (cu == null || id != cu.Id) throw c.Fail(403, "Access denied to customer " + id + ".");
                    found = db.Favorites.Where(f => f.CustomerId == id);
                }
                else
                {
                    if (c.Q("guestId") != g.Id) throw c.Fail(403, "Access denied to guest " + c.Q("guestId") + ".");
                    found = db.Favorites.Where(f => f.GuestId == g.Id && f.CustomerId == null);
                }
                if (query.Contains("Store")) { var s = c.QInt("store"); found = found.Where(f => f.Store == s); }
                if (query.EndsWith("ProductId")) found = found.Where(f => f.ProductId == c.Q("productId"));
                var list = (c.SortDesc(true) ? found.OrderByDescending(f => f.Created) : found.OrderBy(f => f.Created)).ThenByDescending(f => f.Id).ToList();
                return Http.Ok(Http.Paged(c, "favorites", list, f => FavoriteJson(c, f)));
            });

            app.MapGet(P + "/preferenceTypes", (HttpContext c) =>
                Http.Ok(Http.Hal(c, "preferenceTypes", db.Seed.PreferenceTypes.OrderBy(t => t.Category).ThenBy(t => t.Weight).Select(t => TypeJson(c, t)))));

            app.MapGet(P + "/preferenceTypes/search/findAllByCategory", (HttpContext c) =>
                Http.Ok(Http.Hal(c, "preferenceTypes", db.Seed.PreferenceTypes.Where(t => t.Category == c.Q("category")).OrderBy(t => t.Weight).Select(t => TypeJson(c, t)))));

            app.MapGet(P + "/preferenceTypes/{name}", (HttpContext c, string name) =>
                Http.Ok(TypeJson(c, db.PrefType(name) ?? throw c.Fail(404, "No preference type " + name + "."))));

            app.MapGet(P + "/preferenceValues/search/findByPreferenceTypeName", (HttpContext c) =>
            {
                var t = db.PrefType(c.Q("name") ?? "");
                return Http.Ok(Http.Hal(c, "preferenceValues", t == null ? new object[0] : t.Vals.Select(v => PrefJson(c, t, v, false))));
            });

            app.MapGet(P + "/preferenceValues/{id:int}", (HttpContext c, int id) =>
            {
                var t = db.Seed.PreferenceTypes.FirstOrDefault(x => x.Vals.Any(v => v.Id == id)) ?? throw c.Fail(404, "No preference value " + id + ".");
                return Http.Ok(PrefJson(c, t, t.Vals.First(v => v.Id == id), false));
            });
        }

        public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        static PrefTypeRec Type(Db db, string name, string property) =>
            db.PrefType(name ?? "") ?? throw Http.Invalid("Preference", property, $"'{name}' is not a preference type.", "preferenceType.unknown", name);

        static void SetPref(Db db, Dictionary<string, List<string>> prefs, string name, List<string> values)
        {
            var t = Type(db, name, "name");
            var canonical = values.Select(v => t.Vals.FirstOrDefault(x => x.Value.Equals(v, StringComparison.OrdinalIgnoreCase))?.Value
                ?? throw Http.Invalid("Preference", "value", $"'{v}' is not a value of {t.Label}.", "preferenceValue.unknown", v)).Distinct().ToList();
            if (canonical.Count == 0) prefs.Remove(t.Name);
            else prefs[t.Name] = canonical;
        }

        static IResult Message(Db db, JsonObject body, string kind, params (string field, string error)[] required)
        {
            var errors = required.Where(r => string.IsNullOrWhiteSpace(body.Str(r.field))
                    || r.field == "emailAddress" && !System.Text.RegularExpressions.Regex.IsMatch(body.Str(r.field).Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                .Select(r => Http.Error(kind, r.field, r.error, r.field + ".invalid", body.Str(r.field))).ToList();
            if (errors.Count > 0) throw Http.Invalid(errors);
            body["kind"] = kind;
            body["id"] = db.NextId();
            body["received"] = DateTime.UtcNow;
            db.Messages.Add(body);
            return Http.Ok(new { id = (int)body["id"], received = true }, 201);
        }

        static FavoriteRec OwnFavorite(Db db, HttpContext c, int id)
        {
            var (g, cu) = db.Caller(c);
            var f = db.Favorites.FirstOrDefault(x => x.Id == id) ?? throw c.Fail(404, "No favorite " + id + ".");
            if (f.CustomerId != null ? f.CustomerId != cu?.Id : f.GuestId != g.Id) throw c.Fail(403, "Access denied to favorite " + id + ".");
            return f;
        }

        static object Loyalty(CustomerRec cu) => new
        {
            loyaltyHidden = false,
            enrolled = cu.Enrolled,
            availablePoints = cu.Enrolled ? cu.Points : (long?)null,
            rewardsAvailable = cu.Enrolled ? cu.Points / 1000 * 10.0 : (double?)null,
            loyaltyTier = cu.Enrolled ? cu.Tier : null
        };

        public static object PrefJson(HttpContext c, PrefTypeRec t, PrefValue v, bool on) => new
        {
            id = v.Id, type = t.Name, category = t.Category, value = v.Value, label = v.Label, on, weight = v.Weight,
            uri = c.Base() + P + "/preferenceValues/" + v.Id
        };

        static IEnumerable<object> PrefsJson(Db db, HttpContext c, Dictionary<string, List<string>> prefs) =>
            prefs.SelectMany(kv => { var t = db.PrefType(kv.Key); return kv.Value.Select(v => PrefJson(c, t, t.Vals.First(x => x.Value == v), true)); }).ToList();

        static object TypeJson(HttpContext c, PrefTypeRec t) => new
        {
            name = t.Name, label = t.Label, weight = t.Weight, category = t.Category, description = t.Description, widget = t.Widget,
            values = t.Vals.Select(v => PrefJson(c, t, v, false)),
            _links = Http.Links(c.Base() + P + "/preferenceTypes/" + t.Name)
        };

        static object EnabledJson(Db db, HttpContext c, GuestRec g) => Http.Hal(c, "preferenceTypes", g.Enabled.Select(n => TypeJson(c, db.PrefType(n))));

        static object SettingJson(HttpContext c, SettingRec s) => new { id = s.Id, name = s.Name, value = s.Value, _links = Http.Links(c.Base() + P + "/settings/" + s.Id) };

        static object FavoriteJson(HttpContext c, FavoriteRec f)
        {
            var self = c.Base() + P + "/favorites/" + f.Id;
            return new { id = f.Id, productId = f.ProductId, sku6 = f.Sku6, sku10 = f.Sku10, store = f.Store, created = f.Created, _links = Http.Links(self, ("favorite", self)) };
        }

        static object CustomerJson(Db db, HttpContext c, CustomerRec cu) => new
        {
            id = cu.Id, emailAddress = cu.EmailAddress, firstName = cu.FirstName, lastName = cu.LastName, phone = cu.Phone, lastLogin = cu.LastLogin,
            preferences = PrefsJson(db, c, cu.Prefs),
            _links = Http.Links(c.Base() + P + "/customers/" + cu.Id)
        };

        static object GuestJson(Db db, HttpContext c, GuestRec g)
        {
            var cu = db.Customers.FirstOrDefault(x => x.Id == g.CustomerId);
            return new
            {
                id = g.Id, deviceId = g.DeviceId, store = g.Store, firstName = g.FirstName, lastName = g.LastName, phone = g.Phone,
                lastLogin = g.LastLogin, unseenNotifications = g.Unseen,
                customer = cu == null ? null : CustomerJson(db, c, cu),
                enabledPreferences = g.Enabled.Select(n => TypeJson(c, db.PrefType(n))),
                preferences = PrefsJson(db, c, g.Prefs),
                _links = Http.Links(c.Base() + P + "/guests/" + g.Id)
            };
        }
    }
}
