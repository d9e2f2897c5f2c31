// Stand-in for the Reservation API (/reservation-api) and the Notification API (/notification-api).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GuestMobileApp.Server
{
    public static class ReservationApi
    {
        const string P = "/reservation-api";
        public static readonly string[] Statuses = { "CREATED", "CONFIRMED", "COMPLETED", "UNAVAILABLE", "CANCELED_BY_GUEST", "CANCELED_BY_STORE", "EXPIRED" };
        static readonly string[] Active = { "CREATED", "CONFIRMED" };

        public static void Map(WebApplication app, Db db)
        {
            app.MapPost(P + "/reservations", async (HttpContext c) =>
            {
                var (g, cu) = db.Caller(c);
                var body = await c.Body();
                if (body.Str("guestId") != g.Id) throw c.Fail(403, "Access denied to guest " + body.Str("guestId") + ".");
                var cid = body.Int("customerId");
                if (cid != null && cid != cu?.Id) throw c.Fail(403, "Access denied to customer " + cid + ".");
                var store = db.Store(body.Int("store")) ?? throw Http.Invalid("Reservation", "store", $"Store {body.Str("store")} does not exist.", "store.unknown", body.Str("store"));
                if (!store.AcceptingReservations || store.Status != "Open")
                    throw Http.Invalid("Reservation", "store", store.MallName + " is not taking reservations right now.", "store.notAccepting", store.Store);
                var p = db.Product(body.Str("productId")) ?? throw Http.Invalid("Reservation", "productId", $"Product {body.Str("productId")} does not exist.", "productId.unknown", body.Str("productId"));
                var sku10 = body.Str("sku10");
                if (string.IsNullOrWhiteSpace(sku10)) throw Http.Invalid("Reservation", "sku10", "Please select a size.", "sku10.required");
                var sku = p.Skus.FirstOrDefault(s => s.Sku10 == sku10) ?? throw Http.Invalid("Reservation", "sku10", $"{sku10} is not a size of {p.Name}.", "sku10.unknown", sku10);
                if (sku.Qty(store.Store) <= 0)
                    throw Http.Invalid("Reservation", "sku10", $"This item is not currently available at {store.MallName}.", "sku10.unavailable", sku10);
                if (db.Reservations.Any(r => Owns(r, g, cu) && r.Store == store.Store && r.Sku10 == sku10 && Active.Contains(r.Status)))
                    throw Http.Invalid("Reservation", "sku10", "You already have a reservation for this item.", "sku10.duplicate", sku10);
                var now = DateTime.UtcNow;
                var res = new ReservationRec { Id = db.NextId(), Store = store.Store, ProductId = p.Id, Sku10 = sku10, Status = "CREATED", Created = now, Updated = now, GuestId = g.Id, CustomerId = cu?.Id };
                db.Reservations.Add(res);
                StatusChanged(db, c, res);
                return Http.Ok(Json(c, res), 201);
            });

            app.MapMethods(P + "/reservations/{id:int}", new[] { "PATCH" }, async (HttpContext c, int id) =>
            {
                var r = Own(db, c, id);
                var body = await c.Body();
                var status = body.Str("status");
                if (status != null)
                {
                    if (status != "CANCELED_BY_GUEST") throw Http.Invalid("Reservation", "status", "You can only cancel a reservation.", "status.notAllowed", status);
                    if (!Active.Contains(r.Status)) throw Http.Invalid("Reservation", "status", "This reservation can no longer be cancelled.", "status.final", r.Status);
                }
                var note = body.Str("note");
                if (note?.Length > 250) throw Http.Invalid("Reservation", "note", "Keep your note under 250 characters.", "note.tooLong", note);
                if (status != null && status != r.Status) { r.Status = status; r.StatusUpdated = DateTime.UtcNow; }
                if (body.Bool("cleared") is bool cleared) r.Cleared = cleared;
                if (body.ContainsKey("note")) r.Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
                r.Updated = DateTime.UtcNow;
                return Http.Ok(Json(c, r));
            });

            app.MapGet(P + "/reservations/{id:int}", (HttpContext c, int id) => Http.Ok(Json(c, Own(db, c, id))));

            var searches = new[] { "findAllByCustomerIdAndStoreAndProductId", "findByGuestIdAndStoreAndProductId", "findAllByCustomerIdAndStoreAndProductIdAndStatusIn",
                "findByGuestIdAndStoreAndProductIdAndStatusIn", "findByCustomerId", "findByGuestId" };
            app.MapGet(P + "/reservations/search/{query}", (HttpContext c, string query) =>
            {
                if (!searches.Contains(query)) throw c.Fail(404, "No search " + query + ".");
                var (g, cu) = db.Caller(c);
                IEnumerable<ReservationRec> found;
                if (query.Contains("CustomerId"))
                {
                    var cid = c.QInt("customerId");
                    if (cu == null || cid != cu.Id) throw c.Fail(403, "Access denied to customer " + cid + ".");
                    found = db.Reservations.Where(r => r.CustomerId == cid);
                }
                else
                {
                    if (c.Q("guestId") != g.Id) throw c.Fail(403, "Access denied to guest " + c.Q("guestId") + ".");
                    found = db.Reservations.Where(r => r.GuestId == g.Id && r.CustomerId == null);
                }
                if (query.Contains("Store")) { var s = c.QInt("store"); found = found.Where(r => r.Store == s); }
                if (query.Contains("ProductId")) found = found.Where(r => r.ProductId == c.Q("productId"));
                if (query.EndsWith("StatusIn")) { var st = c.Qs("status"); found = found.Where(r => st.Contains(r.Status)); }
                return Http.Ok(Http.Paged(c, "reservations", found.OrderByDescending(r => r.Created).ToList(), r => Json(c, r)));
            });

            app.MapGet(P + "/storeReservations/search/findAllByCustomerIdAndStatusInAndIncludeRecent", (HttpContext c) =>
            {
                var (_, cu) = db.Caller(c);
                var cid = c.QInt("customerId");
                if (cu == null || cid != cu.Id) throw c.Fail(403, "Access denied to customer " + cid + ".");
                var statuses = c.Qs("status");
                var recent = c.QBool("includeRecent");
                var found = db.Reservations.Where(r => r.CustomerId == cid && (statuses.Contains(r.Status)
                    || recent && !r.Cleared && DateTime.UtcNow - (r.StatusUpdated ?? r.Created) <= TimeSpan.FromDays(14)));
                return Http.Ok(Http.Hal(c, "storeReservations", found.OrderByDescending(r => r.Created).GroupBy(r => r.Store)
                    .Select(grp => new { store = db.Store(grp.Key).Json(), reservations = grp.Select(r => Json(c, r)) })));
            });

            app.MapMethods("/notification-api/devices/{id:int}", new[] { "PATCH" }, async (HttpContext c, int id) =>
            {
                var g = db.Guest(c);
                if (!db.Devices.TryGetValue(id, out var d)) throw c.Fail(404, "No device " + id + ".");
                if (d.GuestId != g.Id) throw c.Fail(403, "Access denied to device " + id + ".");
                var token = (await c.Body()).Str("token");
                if (string.IsNullOrWhiteSpace(token)) throw Http.Invalid("Device", "token", "A push token is required.", "token.required");
                d.Token = token;
                return Http.Ok(new { id = d.Id, _links = Http.Links(c.Base() + "/notification-api/devices/" + d.Id) });
            });

            app.MapGet("/notification-api/notificationLogs/search/findGuestNotifications", (HttpContext c) =>
            {
                var g = db.Guest(c);
                var mine = db.Notifications.Where(n => n.GuestId == g.Id);
                var list = (c.SortDesc(true) ? mine.OrderByDescending(n => n.Date).ThenByDescending(n => n.Id) : mine.OrderBy(n => n.Date).ThenBy(n => n.Id)).ToList();
                return Http.Ok(Http.Paged(c, "notificationLogs", list, n => new
                {
                    id = n.Id, date = n.Date,
                    notification = new { notification = new { title = n.Title, text = n.Text, icon = "ic_notification" }, data = n.Data }
                }, 20));
            });
        }

        static bool Owns(ReservationRec r, GuestRec g, CustomerRec cu) => r.CustomerId != null ? r.CustomerId == cu?.Id : r.GuestId == g.Id;

        public static ReservationRec Own(Db db, HttpContext c, int id)
        {
            var (g, cu) = db.Caller(c);
            var r = db.Reservations.FirstOrDefault(x => x.Id == id) ?? throw c.Fail(404, "No reservation " + id + ".");
            if (!Owns(r, g, cu)) throw c.Fail(403, "Access denied to reservation " + id + ".");
            return r;
        }

        public static object Json(HttpContext c, ReservationRec r)
        {
            var self = c.Base() + P + "/reservations/" + r.Id;
            return new
            {
                id = r.Id, productId = r.ProductId, sku10 = r.Sku10, store = r.Store, status = r.Status, created = r.Created, updated = r.Updated,
                statusUpdated = r.StatusUpdated, cleared = r.Cleared, teammateNumber = r.TeammateNumber, note = r.Note, response = r.Response,
                guestId = r.GuestId, customerId = r.CustomerId, _links = Http.Links(self, ("reservation", self))
            };
        }

        // Logs a reservationStatus notification for the guest that made the reservation, when that guest has them enabled.
        public static void StatusChanged(Db db, HttpContext c, ReservationRec r)
        {
            if (!db.Guests.TryGetValue(r.GuestId, out var g) || !g.Enabled.Contains("reservationStatus")) return;
            var p = db.Product(r.ProductId).Name;
            var s = db.Store(r.Store).MallName;
            var text = r.Status switch
            {
                "CREATED" => $"We received your reservation for {p} at {s}.",
                "CONFIRMED" => $"Your {p} is ready for pickup at {s}.",
                "COMPLETED" => $"Thanks for picking up your {p}.",
                "UNAVAILABLE" => $"Sorry, {p} is no longer available at {s}.",
                "EXPIRED" => $"Your reservation for {p} at {s} has expired.",
                _ => $"Your reservation for {p} at {s} was cancelled."
            };
            db.Notify(g.Id, "Reservation update", text, new Dictionary<string, object>
            {
                ["category"] = "reservationStatus", ["status"] = r.Status, ["reservationId"] = r.Id,
                ["images"] = new[] { c.Base() + "/images/products/" + r.Sku10[..6] + "/front.png" }
            });
        }
    }
}
