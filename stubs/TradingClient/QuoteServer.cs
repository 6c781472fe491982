// Stand-in for the quote server behind Hundsun.Framework.H5Service.H5ServiceCaller: snapshots
// computed from the in-memory market, push subscriptions fed when a product's quote changes,
// and the server-side sort of a list of products by a quote field.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using COM.Model;
using TradingClient;

namespace Hundsun.Framework.H5Service
{
    public class SpotData
    {
        public string ProdCode { get; set; }
        public string ProdName { get; set; }

        /// <summary>The product's plate code.</summary>
        public string HqTypeCode { get; set; }
        public string DateTime { get; set; }
        public decimal LastPx { get; set; }
        public decimal PreclosePrice { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal HighPrice { get; set; }
        public decimal LowPrice { get; set; }
        public decimal UpPrice { get; set; }
        public decimal DownPrice { get; set; }
        public decimal BusinessAmount { get; set; }
        public decimal BusinessBalance { get; set; }
        public List<PriceLevel> BidGroup { get; set; }
        public List<PriceLevel> OfferGroup { get; set; }

        /// <summary>Open buy quantity.</summary>
        public decimal buysize { get; set; }

        /// <summary>Open sell quantity.</summary>
        public decimal sellsize { get; set; }
    }

    public class SpotSecu
    {
        public SpotSecu(string prodCode, int marketNo)
        {
            ProdCode = prodCode;
            MarketNo = marketNo;
        }

        public string ProdCode { get; }

        public int MarketNo { get; }
    }

    public class StockBase
    {
        public string ProdCode { get; set; }

        public string HqTypeCode { get; set; }

        public string ProdName { get; set; }
    }

    /// <summary>The quote server's sort fields and the grid column each stands for.</summary>
    public static class QuoteFields
    {
        public static readonly Dictionary<string, string> ByProperty = new Dictionary<string, string>
        {
            { "ProdCode", "prod_code" }, { "ProdName", "prod_name" }, { "LastPx", "last_px" },
            { "PxChange", "px_change" }, { "PxChangeRate", "px_change_rate" }, { "OpenPrice", "open_px" },
            { "HighPrice", "high_px" }, { "LowPrice", "low_px" }, { "PreclosePrice", "preclose_px" },
            { "BusinessAmount", "business_amount" }, { "BusinessBalance", "business_balance" },
            { "Amplitude", "amplitude" }, { "WavgPx", "wavg_px" }, { "EntrustRate", "entrust_rate" },
            { "EntrustDiff", "entrust_diff" }, { "BuyOnePic", "bid_px1" }, { "SellOnePic", "offer_px1" },
            { "BuyOneAmount", "bid_amount1" }, { "SellOneAmount", "offer_amount1" }, { "BuyPic", "bid_px" }, { "SellPic", "offer_px" },
            { "BuyAmount", "bid_size" }, { "SellAmount", "offer_size" }, { "UpPrice", "up_px" }, { "DownPrice", "down_px" }
        };
    }

    public static class H5ServiceCaller
    {
        private static readonly Dictionary<string, List<Action<SpotData>>> subscriptions = new Dictionary<string, List<Action<SpotData>>>();

        static H5ServiceCaller()
        {
            MarketServer.QuoteChanged += Push;
        }

        public static SpotData GetSpotQuoteOne(string prodCode, int marketNo)
        {
            ProductDef product = MarketServer.Product(prodCode);
            if (product == null || MarketServer.MarketOf(product.Market)?.MarketNo != marketNo)
            {
                return null;
            }
            List<PriceLevel> bids = Levels(MarketServer.OpenOrders(product, 1));
            List<PriceLevel> offers = Levels(MarketServer.OpenOrders(product, 2));
            return new SpotData
            {
                ProdCode = product.Code,
                ProdName = product.Name,
                HqTypeCode = product.Plate,
                DateTime = System.DateTime.Now.ToString("HH:mm:ss"),
                LastPx = product.Last,
                PreclosePrice = product.PreClose,
                OpenPrice = product.Open,
                HighPrice = product.High,
                LowPrice = product.Low,
                UpPrice = product.UpLimit,
                DownPrice = product.DownLimit,
                BusinessAmount = product.Volume,
                BusinessBalance = product.Balance,
                BidGroup = bids,
                OfferGroup = offers,
                buysize = bids.Sum(l => l.Amount),
                sellsize = offers.Sum(l => l.Amount)
            };
        }

        public static List<SpotData> GetSpotQuoteList(List<SpotSecu> secus)
        {
            return secus.Select(s => GetSpotQuoteOne(s.ProdCode, s.MarketNo)).Where(s => s != null).ToList();
        }

        public static void AddSpotSubOne(int marketNo, string prodCode, Action<SpotData> callback)
        {
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(prodCode, out List<Action<SpotData>> callbacks))
                {
                    callbacks = new List<Action<SpotData>>();
                    subscriptions[prodCode] = callbacks;
                }
                if (!callbacks.Contains(callback))
                {
                    callbacks.Add(callback);
                }
            }
        }

        public static void AddSpotSubList(List<SpotSecu> secus, Action<SpotData> callback)
        {
            foreach (SpotSecu secu in secus)
            {
                AddSpotSubOne(secu.MarketNo, secu.ProdCode, callback);
            }
        }

        public static void CancelSpotSubOne(int marketNo, string prodCode, Action<SpotData> callback)
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(prodCode, out List<Action<SpotData>> callbacks))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        /// <summary>The given products ordered by a sort field, 0 ascending and 1 descending.</summary>
        public static List<StockBase> SetDataGridSort(string marketCode, List<StockBase> items, string sortField, int sortType)
        {
            string property = QuoteFields.ByProperty.FirstOrDefault(f => f.Value == sortField).Key;
            if (property == null)
            {
                return null;
            }
            var keyed = items.Select(item =>
            {
                CCERStock row = new CCERStock { ProdCode = item.ProdCode, HqTypeCode = item.HqTypeCode };
                ProductDef product = MarketServer.Product(item.ProdCode);
                if (product != null)
                {
                    row.ProdName = product.Name;
                    row.HqTypeCode = product.Plate;
                    H5SDK.Connection.SnapShotCaches.Instance.copy(row, GetSpotQuoteOne(product.Code, MarketServer.MarketOf(product.Market).MarketNo));
                }
                return new { Item = new StockBase { ProdCode = row.ProdCode, HqTypeCode = row.HqTypeCode, ProdName = row.ProdName }, Key = typeof(CCERStock).GetProperty(property).GetValue(row) };
            });
            var sorted = sortType == 0 ? keyed.OrderBy(k => k.Key) : keyed.OrderByDescending(k => k.Key);
            return sorted.ThenBy(k => k.Item.ProdCode).Select(k => k.Item).ToList();
        }

        private static List<PriceLevel> Levels(List<OrderDef> orders)
        {
            return orders.GroupBy(o => o.Price).Select(g => new PriceLevel { Price = g.Key, Amount = g.Sum(o => o.Remain) }).ToList();
        }

        private static void Push(string prodCode)
        {
            List<Action<SpotData>> callbacks;
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(prodCode, out callbacks))
                {
                    return;
                }
                callbacks = new List<Action<SpotData>>(callbacks);
            }
            ProductDef product = MarketServer.Product(prodCode);
            SpotData spot = GetSpotQuoteOne(prodCode, MarketServer.MarketOf(product.Market).MarketNo);
            foreach (Action<SpotData> callback in callbacks)
            {
                ThreadPool.QueueUserWorkItem(_ => callback(spot));
            }
        }
    }
}
