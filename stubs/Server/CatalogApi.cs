// Stand-in for the Product API (/product-api) and the Store API (/store-api): search, filters, suggestions, stores and locations.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GuestMobileApp.Server
{
    public static class CatalogApi
    {
        const StringComparison I = StringComparison.OrdinalIgnoreCase;
        public static readonly string[] Genders = { "Women", "Men", "Boys", "Girls" };
        static readonly string[] LetterSizes = { "XXS", "XS", "S", "M", "L", "XL", "XXL" };
        static readonly (string name, string param, Func<ProductRec, IEnumerable<string>> values)[] Facets =
        {
            ("Department", "superDepartment", p => new[] { p.SuperDepartment }),
            ("Category", "category", p => new[] { p.Category }),
            ("Color", "color", p => p.Skus.Select(s => s.ColorFamily)),
            ("Size", "sizes", p => p.Skus.Where(s => s.Size != null).Select(s => s.Size)),
            ("Brand", "brand", p => new[] { p.Brand })
        };

        public static void Map(WebApplication app, Db db)
        {
            app.MapGet("/product-api/store/{store:int}/products", (HttpContext c, int store) =>
                Http.Ok(PageJson(db, c, Store(db, c, store).Store)));

            app.MapGet("/product-api/store/{store:int}/products/filters", (HttpContext c, int store) =>
            {
                Store(db, c, store);
                var filters = new List<object>();
                var departments = Search(db, c, store, "superDepartment", "category").ToList();
                if (departments.Count > 0)
                    filters.Add(new
                    {
                        name = "Department",
                        values = departments.GroupBy(p => p.SuperDepartment).Select(g => Value("superDepartment", g.Key,
                            g.Select(p => p.Category).Distinct().OrderBy(x => x).Select(x => Value("category", x, null)).ToList()))
                    });
                foreach (var f in Facets.Skip(2))
                {
                    var values = Search(db, c, store, f.param).SelectMany(f.values).Distinct().OrderBy(SizeOrder).ThenBy(v => v).ToList();
                    if (values.Count > 0) filters.Add(new { name = f.name, values = values.Select(v => Value(f.param, v, null)) });
                }
                return Http.Ok(filters);
            });

            app.MapGet("/product-api/store/{store:int}/products/suggest", (HttpContext c, int store) =>
            {
                Store(db, c, store);
                var term = (c.Q("search") ?? "").Trim();
                var exact = term == "" ? null : db.Seed.Products.FirstOrDefault(p => p.Id == term || p.Skus.Any(k => k.Sku6 == term || k.Sku10 == term));
                object match = null;
                if (exact != null)
                {
                    var sku = exact.Skus.FirstOrDefault(k => k.Sku10 == term) ?? exact.Skus.FirstOrDefault(k => k.Sku6 == term) ?? exact.Skus[0];
                    match = new
                    {
                        id = exact.Id, sku6 = sku.Sku6, name = exact.Name, sku10 = term.Length == 10 ? term : null, searchTerm = term,
                        minPrice = exact.SellPrice / 100m, maxPrice = exact.SellPrice / 100m, minBasePrice = exact.Price / 100m, maxBasePrice = exact.Price / 100m,
                        eventPricing = exact.EventPricing, onSale = exact.Sale != null, availableInStore = exact.InStock(store), defaultView = Views(c, exact, sku.Sku6)[0]
                    };
                }
                var suggestions = term.Length < 2 ? new List<string>() : Search(db, c, store, "search")
                    .SelectMany(p => new[] { p.Name, p.Category, p.Brand, p.SuperDepartment }.Concat(p.Skus.Select(k => k.ColorDescription)))
                    .Distinct().Where(x => x.Contains(term, I)).OrderBy(x => !x.StartsWith(term, I)).ThenBy(x => x).Take(8).ToList();
                return Http.Ok(new { suggestions, productMatch = match });
            });

            app.MapGet("/product-api/store/{store:int}/genderAvailability", (HttpContext c, int store) =>
            {
                Store(db, c, store);
                return Http.Ok(Genders.Select(g =>
                {
                    var count = db.Seed.Products.Count(p => p.Gender == g && p.InStock(store));
                    return new { gender = g, count, availableInStore = count > 0 };
                }));
            });

            app.MapGet("/product-api/superdepartments", (HttpContext c) =>
                Http.Ok(Search(db, c, OptionalStore(db, c), "superDepartment", "category").GroupBy(p => p.SuperDepartment)
                    .Select(g => new { departmentName = g.Key, categories = g.Select(p => p.Category).Distinct() })));

            app.MapGet("/product-api/filter/brands", (HttpContext c) =>
                Http.Ok(new { name = "Brand", values = Search(db, c, OptionalStore(db, c), "brand").Select(p => p.Brand).Distinct().OrderBy(b => b) }));

            app.MapGet("/product-api/product/{id}", (HttpContext c, string id) =>
                Http.Ok(ProductJson(db, c, db.Product(id) ?? throw c.Fail(404, "No product " + id + "."))));

            app.MapGet("/product-api/product/search/findByProductIdIn", (HttpContext c) =>
                Http.Ok(Http.Hal(c, "products", c.Qs("productId").Distinct().Select(db.Product).Where(p => p != null).Select(p => ProductJson(db, c, p)))));

            app.MapGet("/store-api/stores/{store:int}", (HttpContext c, int store) => Http.Ok(Store(db, c, store).Json()));

            app.MapGet("/store-api/stores/search/findAllByStore", (HttpContext c) =>
                Http.Ok(Http.Hal(c, "stores", c.Qs("store").Select(s => int.TryParse(s, out var n) ? db.Store(n) : throw Http.Invalid("Store", "store", $"'{s}' is not a store number.", "typeMismatch", s))
                    .Where(s => s != null).Select(s => s.Json()))));

            app.MapGet("/store-api/locations/search/suggest", (HttpContext c) =>
            {
                var term = (c.Q("search") ?? "").Trim();
                if (term.Length < 2) throw Http.Invalid("LocationSearch", "search", "Enter at least 2 characters of a city or zip code.", "search.tooShort", term);
                if (!term.All(ch => char.IsLetterOrDigit(ch) || " .,'-".Contains(ch)))
                    throw Http.Invalid("LocationSearch", "search", "Enter a city or zip code.", "search.invalid", term);
                var parts = term.Split(',', 2);
                var city = parts[0].Trim();
                var state = parts.Length > 1 ? parts[1].Trim() : "";
                var found = db.Seed.Locations.Where(l => term.All(char.IsDigit) ? l.Zip.StartsWith(term)
                    : l.City.StartsWith(city, I) && l.State.StartsWith(state, I));
                return Http.Ok(Http.Hal(c, "locations", found.Select(l => new { city = l.City, state = l.State, zip = l.Zip, geoLocation = new { lat = l.Lat, lon = l.Lon } })));
            });

            app.MapGet("/store-api/stores/search/findByLocation", (HttpContext c) =>
            {
                double? lat = c.QDouble("lat"), lon = c.QDouble("lon");
                if (lat is not (>= -90 and <= 90) || lon is not (>= -180 and <= 180))
                    throw Http.Invalid("Location", lat == null ? "lat" : "lon", "A latitude and longitude are required.", "location.invalid", c.Q(lat == null ? "lat" : "lon"));
                return Http.Ok(Http.Hal(c, "stores", db.Seed.Stores.Select(s => (s, d: Miles(lat.Value, lon.Value, s.Lat, s.Lon)))
                    .Where(x => x.d <= 150).OrderBy(x => x.d).Select(x => x.s.Json(Math.Round(x.d, 1)))));
            });
        }

        public static StoreRec Store(Db db, HttpContext c, int store) => db.Store(store) ?? throw c.Fail(404, "No store " + store + ".");

        static int? OptionalStore(Db db, HttpContext c) => c.QInt("store") is int s ? Store(db, c, s).Store : null;

        static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            double R(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(R(lat2 - lat1) / 2), 2) + Math.Cos(R(lat1)) * Math.Cos(R(lat2)) * Math.Pow(Math.Sin(R(lon2 - lon1) / 2), 2);
            return 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
        }

        static int SizeOrder(string v) => Array.IndexOf(LetterSizes, v) is var i && i >= 0 ? i : int.TryParse(v, out var n) ? 100 + n : 1000;

        static object Value(string paramName, string value, List<object> subValues) => new { value, paramName, subValues };

        static string Haystack(ProductRec p) => string.Join(" ", new[] { p.Id, p.Name, p.Brand, p.Gender, p.SuperDepartment, p.Category }
            .Concat(p.Skus.SelectMany(s => new[] { s.ColorDescription, s.ColorFamily, s.Sku6, s.Sku10 }))).ToLowerInvariant();

        public static List<PromotionRec> Promotions(Db db, ProductRec p) => db.Seed.Promotions.Where(pr => pr.Active && p.Promos.Contains(pr.Id)).ToList();

        // Products matching the query of c (gender, search, promotionServiceIds, filters, My Sizes), in stock at store when one is given; ignore lists keys not to apply.
        public static IEnumerable<ProductRec> Search(Db db, HttpContext c, int? store, params string[] ignore)
        {
            IEnumerable<ProductRec> q = db.Seed.Products;
            if (store != null) q = q.Where(p => p.InStock(store.Value));
            var gender = c.Q("gender");
            if (!ignore.Contains("gender") && !string.IsNullOrEmpty(gender) && !gender.Equals("Undefined", I)) q = q.Where(p => p.Gender.Equals(gender, I));
            var words = (ignore.Contains("search") ? "" : c.Q("search") ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0) q = q.Where(p => words.All(Haystack(p).Contains));
            var promos = c.Qs("promotionServiceIds");
            if (promos.Count > 0) q = q.Where(p => Promotions(db, p).Any(pr => pr.ServiceIds.Any(id => promos.Contains(id.ToString()))));
            foreach (var f in Facets.Where(f => !ignore.Contains(f.param)))
            {
                var values = c.Qs(f.param);
                if (values.Count > 0) q = q.Where(p => f.values(p).Any(v => values.Contains(v, StringComparer.OrdinalIgnoreCase)));
            }
            foreach (var t in db.Seed.PreferenceTypes.Where(t => t.Category == "MY_SIZES" && t.Name != "gender"))
            {
                var sizes = c.Qs(t.Name);
                if (sizes.Count > 0) q = q.Where(p => p.SizeType != t.Name || p.Skus.Any(s => sizes.Contains(s.Size) && (store == null || s.Qty(store.Value) > 0)));
            }
            return q;
        }

        static IEnumerable<ProductRec> Sort(HttpContext c, IEnumerable<ProductRec> q)
        {
            var sort = c.Qs("sort");
            var field = sort.FirstOrDefault()?.ToLowerInvariant() ?? "arrival";
            var desc = sort.Count > 1 ? sort[1].Equals("desc", I) : field != "price";
            var words = (c.Q("search") ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var sorted = field switch
            {
                "price" => desc ? q.OrderByDescending(p => p.SellPrice) : q.OrderBy(p => p.SellPrice),
                "relevance" => q.OrderByDescending(p => (desc ? 1 : -1) * words.Count(w => p.Name.ToLowerInvariant().Contains(w))).ThenBy(p => p.Arrived),
                "name" => desc ? q.OrderByDescending(p => p.Name) : q.OrderBy(p => p.Name),
                _ => desc ? q.OrderBy(p => p.Arrived) : q.OrderByDescending(p => p.Arrived)
            };
            return sorted.ThenBy(p => p.Id);
        }

        // Spring Page of product summaries for the query of c, with the per-gender counts of the same query.
        public static object PageJson(Db db, HttpContext c, int? store)
        {
            var all = Sort(c, Search(db, c, store)).ToList();
            int page = Math.Max(0, c.QInt("page") ?? 0), size = Math.Max(1, c.QInt("size") ?? 20);
            var content = all.Skip(page * size).Take(size).Select(p => Summary(db, c, p)).ToList();
            var others = Search(db, c, store, "gender").ToList();
            return new
            {
                content, size, number = page, totalElements = all.Count, totalPages = (all.Count + size - 1) / size,
                first = page == 0, last = (page + 1) * size >= all.Count, numberOfElements = content.Count,
                availableGenders = Genders.Select(g => new { gender = g, count = others.Count(p => p.Gender == g) }).Where(g => g.count > 0)
            };
        }

        static List<Dictionary<string, object>> Views(HttpContext c, ProductRec p, string sku6)
        {
            var views = p.SuperDepartment == "Bottoms" ? new[] { "FRONT", "BACK", "BACK_POCKET", "SWATCH" } : new[] { "FRONT", "BACK", "SWATCH" };
            return views.Select(v => new Dictionary<string, object>
            {
                ["view"] = v, ["width"] = v == "SWATCH" ? 100 : 1024, ["height"] = v == "SWATCH" ? 100 : 1200,
                ["path"] = c.Base() + "/images/products/" + sku6 + "/" + v.ToLowerInvariant() + ".png"
            }).ToList();
        }

        static object Summary(Db db, HttpContext c, ProductRec p)
        {
            var colors = c.Qs("color");
            var sku = p.Skus.FirstOrDefault(s => colors.Contains(s.ColorFamily, StringComparer.OrdinalIgnoreCase)) ?? p.Skus[0];
            var views = Views(c, p, sku.Sku6);
            return new
            {
                id = p.Id, name = p.Name, brand = p.Brand, colorCount = p.Colors.Length, price = p.SellPrice / 100m,
                minPrice = p.SellPrice / 100m, maxPrice = p.SellPrice / 100m, minBasePrice = p.Price / 100m, maxBasePrice = p.Price / 100m,
                eventPricing = p.EventPricing, onSale = p.Sale != null, hasSpecialOffer = Promotions(db, p).Count > 0,
                viewPaths = views.ToDictionary(v => (string)v["view"], v => (object)v),
                defaultImage = views[0]["path"], defaultImageWidth = 1024, defaultImageHeight = 1200, sku6 = sku.Sku6
            };
        }

        static object ProductJson(Db db, HttpContext c, ProductRec p) => new
        {
            productId = p.Id, name = p.Name, price = p.Price, salePrice = p.Sale, eventPricing = p.EventPricing,
            colorViewPaths = p.Colors.Select(col => new { colorCode = col[0], colorDescription = col[1], viewPaths = Views(c, p, p.Id + col[0]) }),
            skus = p.Skus.Select(s => new
            {
                sku6 = s.Sku6, sku10 = s.Sku10, colorCode = s.ColorCode, colorDescription = s.ColorDescription,
                sizeCode = s.SizeCode, sizeDescription = s.Size, size = s.Size, sizeName = s.Size == null ? null : p.SizeName,
                dimensionCode = s.DimensionCode, dimensionName = s.Dimension == null ? null : p.DimensionName, dimensionDescription = s.Dimension,
                basePrice = p.Price, price = p.SellPrice, eventPricing = p.EventPricing,
                inventory = s.Stock.ToDictionary(kv => "store_" + kv.Key, kv => kv.Value)
            }),
            longDescription = p.Description, careInstructions = p.Care, countryOfOrigin = p.Origin, classId = p.ClassId, departmentId = p.DepartmentId,
            availableOnline = p.Online, brandNames = new[] { p.Brand }, superDepartment = p.SuperDepartment, categories = new[] { p.Category },
            promotionRelations = Promotions(db, p).Select(pr => new { shortName = pr.ShortName, id = pr.Id })
        };
    }
}
