// Stand-in of the back-office server the IxsaZa app syncs with (the real server can't be had):
// the data it holds, in memory, as JSON nodes, seeded from seed.json, plus what it has received.
using System.Globalization;
using System.Text.Json.Nodes;

namespace WebApi
{
    /// <summary>A sale voucher the server holds: the body as the app posted it, under the id the server gave it.</summary>
    public sealed class ReceivedVoucher
    {
        public string Endpoint { get; init; }
        public string PostedId { get; init; }
        public string VoucherId { get; init; }
        public JsonObject Body { get; init; }
    }

    /// <summary>One call of api/print/{paper}/{voucherid}, with the voucher as it was held then.</summary>
    public sealed class PrintJob
    {
        public int JobId { get; init; }
        public string Paper { get; init; }
        public string VoucherId { get; init; }
        public JsonObject Voucher { get; init; }
        public DateTime At { get; init; }
    }

    public sealed class BackOfficeStore
    {
        /// <summary>The GET endpoints that serve a seeded table (api/{name}), in the seed's own key names.</summary>
        public static readonly string[] TableNames =
        {
            "user", "itemgroup", "itemsubgroup", "pricetype", "item", "ItemMultiBarcode",
            "customer", "programoption", "businessinfo", "saleperson", "smartpay"
        };

        public object Sync { get; } = new object();
        public string DatabaseName { get; set; }
        /// <summary>What each GET api/{name} serves (JsonArray, or the JsonObject of businessinfo).</summary>
        public Dictionary<string, JsonNode> Tables { get; } = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Opening stock by itemid.</summary>
        public Dictionary<int, decimal> OpeningStock { get; } = new Dictionary<int, decimal>();

        /// <summary>Every body posted to api/customer/single, in order, as posted.</summary>
        public List<JsonObject> ReceivedCustomers { get; } = new List<JsonObject>();
        /// <summary>Every voucher post, in order.</summary>
        public List<ReceivedVoucher> ReceivedVouchers { get; } = new List<ReceivedVoucher>();
        /// <summary>The vouchers held now, by server voucher id (a later post of the same id replaces it).</summary>
        public Dictionary<string, ReceivedVoucher> Vouchers { get; } = new Dictionary<string, ReceivedVoucher>();
        public List<PrintJob> PrintJobs { get; } = new List<PrintJob>();

        int lastVoucherNo;

        public JsonArray Customers => (JsonArray)Tables["customer"];

        public static BackOfficeStore Load(string seedPath)
        {
            var seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            var store = new BackOfficeStore { DatabaseName = (string)seed["database"] };
            foreach (var name in TableNames)
            {
                var node = seed.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                store.Tables[name] = node?.DeepClone() ?? (name == "businessinfo" ? null : new JsonArray());
            }
            if (seed["openingstock"] is JsonObject stock)
                foreach (var p in stock)
                    store.OpeningStock[int.Parse(p.Key, CultureInfo.InvariantCulture)] = p.Value.GetValue<decimal>();
            return store;
        }

        /// <summary>Stores or replaces the customer by customerid.</summary>
        public void SaveCustomer(JsonObject customer)
        {
            lock (Sync)
            {
                ReceivedCustomers.Add(customer);
                var id = (string)customer["customerid"];
                var list = Customers;
                var old = list.FirstOrDefault(c => (string)c?["customerid"] == id);
                var copy = customer.DeepClone();
                if (old == null)
                    list.Add(copy);
                else
                    list[list.IndexOf(old)] = copy;
            }
        }

        /// <summary>
        /// Stores a posted voucher and returns its server id. A voucher it already holds is replaced
        /// under the same id. Otherwise salevoucher/single keeps the device's id without its '@'
        /// when no held voucher has it, and singlewithoutoldvoucherid always gives a new id.
        /// </summary>
        public string SaveVoucher(string endpoint, JsonObject voucher, bool keepOldId)
        {
            lock (Sync)
            {
                var postedId = (string)voucher["voucherid"];
                string id;
                if (postedId != null && Vouchers.ContainsKey(postedId))
                    id = postedId;
                else if (keepOldId && !string.IsNullOrWhiteSpace(postedId?.TrimStart('@')) && !Vouchers.ContainsKey(postedId.TrimStart('@')))
                    id = postedId.TrimStart('@');
                else
                {
                    do id = "SV" + (++lastVoucherNo).ToString("000000", CultureInfo.InvariantCulture);
                    while (Vouchers.ContainsKey(id));
                }
                var received = new ReceivedVoucher { Endpoint = endpoint, PostedId = postedId, VoucherId = id, Body = voucher };
                ReceivedVouchers.Add(received);
                Vouchers[id] = received;
                return id;
            }
        }

        /// <summary>
        /// Opening stock less the quantities of the sale vouchers held, plus those of the returns
        /// (invtype "r"); null for an item it doesn't hold.
        /// </summary>
        public decimal? StockBalance(int itemid)
        {
            lock (Sync)
            {
                var known = OpeningStock.TryGetValue(itemid, out var balance)
                    || ((JsonArray)Tables["item"]).Any(i => (int?)i?["itemid"] == itemid);
                if (!known)
                    return null;
                foreach (var v in Vouchers.Values)
                {
                    var sign = string.Equals((string)v.Body["invtype"], "r", StringComparison.OrdinalIgnoreCase) ? 1 : -1;
                    if (v.Body["voucherDetail"] is not JsonArray details)
                        continue;
                    foreach (var d in details.OfType<JsonObject>())
                        if ((int?)d["itemid"] == itemid && d["qty"] != null)
                            balance += sign * d["qty"].GetValue<decimal>();
                }
                return balance;
            }
        }

        /// <summary>Records a print job of a held voucher; null when the voucher isn't held.</summary>
        public PrintJob Print(string paper, string voucherid)
        {
            lock (Sync)
            {
                if (!Vouchers.TryGetValue(voucherid, out var v))
                    return null;
                var job = new PrintJob
                {
                    JobId = PrintJobs.Count + 1,
                    Paper = paper,
                    VoucherId = voucherid,
                    Voucher = (JsonObject)v.Body.DeepClone(),
                    At = DateTime.Now
                };
                PrintJobs.Add(job);
                return job;
            }
        }

        public string TableJson(string name)
        {
            lock (Sync)
                return Tables[name]?.ToJsonString() ?? "null";
        }
    }
}
