// Stand-in of the back-office server the IxsaZa app syncs with (the real server can't be had):
// the endpoints of the app's WebAPI client, serving what the store holds and storing what the app posts.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApi
{
    public static class BackOffice
    {
        public const string DefaultUrl = "http://127.0.0.1:7100";

        static readonly string[] Papers = { "slip", "a5", "a4", "a5withoutcashreceiveinfo", "a4withoutcashreceiveinfo" };

        /// <summary>The store of the server started last.</summary>
        public static BackOfficeStore Store { get; private set; }

        /// <summary>Starts the server in-process (for tests) and returns it; stop it with StopAsync/DisposeAsync.</summary>
        public static WebApplication Start(string url = DefaultUrl, string seedPath = null)
        {
            var app = Create(new[] { "--urls", url }, seedPath);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// Builds the server. The address comes from --urls (or the urls setting), else 127.0.0.1:7100;
        /// the seed from seedPath, else --seed, else seed.json beside the assembly.
        /// </summary>
        public static WebApplication Create(string[] args, string seedPath = null)
        {
            // No watching of config files: a test process starts several servers, and each
            // watcher takes one of the machine's few inotify instances.
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                Args = args.Append("--hostBuilder:reloadConfigOnChange=false").ToArray(),
                ApplicationName = typeof(BackOffice).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            seedPath ??= builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");

            var store = BackOfficeStore.Load(seedPath);
            var app = builder.Build();
            Map(app, store);
            Store = store;
            return app;
        }

        static void Map(WebApplication app, BackOfficeStore store)
        {
            app.MapGet("/api/database", () => Results.Text(store.DatabaseName, "text/plain"));

            foreach (var name in BackOfficeStore.TableNames)
                app.MapGet("/api/" + name, () => Results.Text(store.TableJson(name), "application/json"));

            app.MapPost("/api/customer/single", async (HttpRequest request) =>
            {
                if (await ReadObject(request) is not JsonObject customer || string.IsNullOrWhiteSpace((string)customer["customerid"]))
                    return Results.BadRequest();
                store.SaveCustomer(customer);
                return Results.Ok();
            });

            app.MapPost("/api/salevoucher/single", async (HttpRequest request) =>
                await SaveVoucher(request, store, "salevoucher/single", keepOldId: true));

            app.MapPost("/api/salevoucher/singlewithoutoldvoucherid", async (HttpRequest request) =>
                await SaveVoucher(request, store, "salevoucher/singlewithoutoldvoucherid", keepOldId: false));

            app.MapGet("/api/item/getstockbalance/{itemid:int}", (int itemid) =>
            {
                var balance = store.StockBalance(itemid);
                return balance == null
                    ? Results.NotFound()
                    : Results.Text(balance.Value.ToString(CultureInfo.InvariantCulture), "text/plain");
            });

            app.MapGet("/api/print/{paper}/{voucherid}", (string paper, string voucherid) =>
            {
                paper = Papers.FirstOrDefault(p => string.Equals(p, paper, StringComparison.OrdinalIgnoreCase));
                var job = paper == null ? null : store.Print(paper, voucherid);
                if (job == null)
                    return Results.NotFound();
                var answer = new JsonObject { ["jobid"] = job.JobId, ["paper"] = job.Paper, ["voucherid"] = job.VoucherId };
                return Results.Text(answer.ToJsonString(), "application/json");
            });
        }

        static async Task<IResult> SaveVoucher(HttpRequest request, BackOfficeStore store, string endpoint, bool keepOldId)
        {
            if (await ReadObject(request) is not JsonObject voucher)
                return Results.BadRequest();
            var id = store.SaveVoucher(endpoint, voucher, keepOldId);
            return Results.Text(JsonSerializer.Serialize(id), "application/json");
        }

        static async Task<JsonNode> ReadObject(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
