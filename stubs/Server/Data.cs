// Stand-in backend data: the seed (data.json, embedded) and the in-memory state the server keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace GuestMobileApp.Server
{
    public sealed class Seed
    {
        public List<StoreRec> Stores;
        public List<LocationRec> Locations;
        public List<ProductRec> Products;
        public List<PromotionRec> Promotions;
        public Dictionary<string, BannerRec> Banners;
        public Dictionary<string, string[]> Pages;
        public List<PrefTypeRec> PreferenceTypes;
        public List<CustomerRec> Customers;
        public string LoyaltyInfo;
    }

    public sealed class StoreRec
    {
        public int Store;
        public string MallName, Address1, Address2, City, State, Zip, Phone, Instagram, HolidayHours, Status;
        public double Lat, Lon;
        public bool AcceptingReservations;
        public string[] Hours;
        static readonly string[] Days = { "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" };

        public object Json(double? distance = null) => new
        {
            store = Store, address1 = Address1, address2 = Address2, city = City, state = State, zip = Zip, mallName = MallName, phone = Phone,
            distance, location = new { lat = Lat, lon = Lon }, instagram = Instagram, holidayHours = HolidayHours,
            acceptingReservations = AcceptingReservations, status = Status,
            storeHours = Days.Select((d, i) => (d, h: Hours[i].Split('-'))).ToDictionary(x => x.d, x => (object)new { open = x.h[0], close = x.h[1] })
        };
    }

    public sealed class LocationRec
    {
        public string City, State, Zip;
        public double Lat, Lon;
    }

    public sealed class ProductRec
    {
        public string Id, Name, Brand, Gender, SuperDepartment, Category, Description, Care, Origin, SizeName, DimensionName, SizeType;
        public int DepartmentId, ClassId, Price, Arrived;
        public int? Sale;
        public bool EventPricing, Online;
        public string[] Sizes = new string[0], Dimensions = new string[0];
        public string[][] Colors;
        public int[] Stores = new int[0];
        public long[] Promos = new long[0];
        [JsonIgnore] public List<Sku> Skus = new();
        public int SellPrice => Sale ?? Price;
        public bool InStock(int store) => Skus.Any(s => s.Qty(store) > 0);
    }

    public sealed class Sku
    {
        public string Sku6, Sku10, ColorCode, ColorDescription, ColorFamily, Size, SizeCode, Dimension, DimensionCode;
        public Dictionary<int, int> Stock = new();
        public int Qty(int store) => Stock.TryGetValue(store, out var q) ? q : 0;
    }

    public sealed class PromotionRec
    {
        public long Id;
        public string Title, ShortName, Alias, Body;
        public int StartDays, EndDays;
        public long[] ServiceIds = new long[0];
        [JsonIgnore] public DateTime Start, End;
        public bool Active => Start <= DateTime.UtcNow && DateTime.UtcNow <= End;
    }

    public sealed class BannerRec
    {
        public string Title, Alt, Link, LinkTitle;
        public int Height;
    }

    public sealed class PrefTypeRec
    {
        public string Name, Label, Category, Description, Widget;
        public int Weight;
        public string[][] Values = new string[0][];
        [JsonIgnore] public List<PrefValue> Vals = new();
    }

    public sealed class PrefValue
    {
        public int Id, Weight;
        public string Value, Label;
    }

    public sealed class CustomerRec
    {
        public int Id;
        public string EmailAddress, Password, FirstName, LastName, Phone;
        public DateTime? LastLogin;
        public Dictionary<string, List<string>> Prefs = new();
        public bool Enrolled;
        public long Points;
        public string Tier;
    }

    public sealed class GuestRec
    {
        public string Id, Token, FirstName, LastName, Phone, LastLogin;
        public int DeviceId, Unseen;
        public int? Store, CustomerId;
        public Dictionary<string, List<string>> Prefs = new();
        public List<string> Enabled = new();
        public Dictionary<string, SettingRec> Settings = new();
    }

    public sealed class SettingRec
    {
        public int Id;
        public string Name, Value;
    }

    public sealed class DeviceRec
    {
        public int Id;
        public string GuestId, Token;
    }

    public sealed class FavoriteRec
    {
        public int Id, Store;
        public int? CustomerId;
        public string ProductId, Sku6, Sku10, GuestId;
        public DateTime Created;
    }

    public sealed class ReservationRec
    {
        public int Id, Store;
        public int? CustomerId, TeammateNumber;
        public string ProductId, Sku10, Status, Note, Response, GuestId;
        public DateTime Created, Updated;
        public DateTime? StatusUpdated;
        public bool Cleared;
    }

    public sealed class NotificationRec
    {
        public int Id;
        public string GuestId, Title, Text;
        public DateTime Date;
        public Dictionary<string, object> Data;
    }

    public sealed class Db
    {
        public readonly SemaphoreSlim Gate = new(1, 1);
        public Seed Seed;
        public readonly Dictionary<string, GuestRec> Guests = new();
        public readonly Dictionary<int, DeviceRec> Devices = new();
        public readonly List<FavoriteRec> Favorites = new();
        public readonly List<ReservationRec> Reservations = new();
        public readonly List<NotificationRec> Notifications = new();
        public readonly List<JsonObject> Messages = new();
        public readonly HashSet<string> Unpublished = new();
        public List<CustomerRec> Customers;
        public string LoyaltyOutage, Deprecated;
        int next = 1;

        public int NextId() => next++;

        public static Db Load()
        {
            using var stream = typeof(Db).Assembly.GetManifestResourceStream("data.json");
            var seed = JsonSerializer.Deserialize<Seed>(stream, Http.Json);
            var db = new Db { Seed = seed, Customers = seed.Customers };
            foreach (var p in seed.Products)
                for (int ci = 0; ci < p.Colors.Length; ci++)
                {
                    var sizes = p.Sizes.Length > 0 ? p.Sizes : new string[] { null };
                    var dims = p.Dimensions.Length > 0 ? p.Dimensions : new string[] { null };
                    for (int si = 0; si < sizes.Length; si++)
                        for (int di = 0; di < dims.Length; di++)
                        {
                            var c = p.Colors[ci];
                            var sku = new Sku
                            {
                                Sku6 = p.Id + c[0], ColorCode = c[0], ColorDescription = c[1], ColorFamily = c[2],
                                Size = sizes[si], SizeCode = sizes[si] == null ? "00" : (si + 1).ToString("D2"),
                                Dimension = dims[di], DimensionCode = dims[di] == null ? "00" : (di + 1).ToString("D2")
                            };
                            sku.Sku10 = sku.Sku6 + sku.SizeCode + sku.DimensionCode;
                            // Stock per store the product is carried in: (colour + size + length index + store) % 4, so about a quarter is sold out.
                            foreach (var s in p.Stores) sku.Stock[s] = (ci + si + di + s) % 4;
                            p.Skus.Add(sku);
                        }
                }
            foreach (var t in seed.PreferenceTypes)
                t.Vals = t.Values.Select((v, i) => new PrefValue { Id = db.NextId(), Value = v[0], Label = v[1], Weight = i }).ToList();
            foreach (var pr in seed.Promotions)
            {
                pr.Start = DateTime.UtcNow.Date.AddDays(pr.StartDays);
                pr.End = DateTime.UtcNow.Date.AddDays(pr.EndDays + 1).AddSeconds(-1);
            }
            foreach (var c in db.Customers) c.Id = db.NextId();
            return db;
        }

        public StoreRec Store(int? number) => Seed.Stores.FirstOrDefault(s => s.Store == number);

        public ProductRec Product(string id) => Seed.Products.FirstOrDefault(p => p.Id == id);

        public PrefTypeRec PrefType(string name) => Seed.PreferenceTypes.FirstOrDefault(t => t.Name == name);

        public CustomerRec CustomerByEmail(string email) =>
            Customers.FirstOrDefault(c => string.Equals(c.EmailAddress, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        public void Notify(string guestId, string title, string text, Dictionary<string, object> data)
        {
            Notifications.Add(new NotificationRec { Id = NextId(), GuestId = guestId, Title = title, Text = text, Date = DateTime.UtcNow, Data = data });
            Guests[guestId].Unseen++;
        }
    }
}
