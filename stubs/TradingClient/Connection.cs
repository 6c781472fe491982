// Stand-in for the client's quote connection H5SDK.Connection: the snapshot caches the client
// fills after it connects, and the connection's label, sort-field and hidden-column maps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using COM.Model;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;

namespace H5SDK.Connection
{
    public class SdkConnection
    {
        public static SdkConnection Instance { get; } = new SdkConnection();

        /// <summary>Labels of the market menu entries.</summary>
        public Dictionary<string, string> m_MarketCodeName { get; } = new Dictionary<string, string>
        {
            { "ALLMARKET", "全部" }
        };

        /// <summary>Grid column (Stock property) to the quote server's sort field.</summary>
        public Dictionary<string, string> fieldNameDic { get; } = new Dictionary<string, string>(QuoteFields.ByProperty);

        /// <summary>Columns hidden on the buy-delist tab.</summary>
        public List<string> DlistBuyNoVty { get; } = new List<string> { "SellOnePic", "SellOneAmount", "SellAmount" };

        /// <summary>Columns hidden on the sell-delist tab.</summary>
        public List<string> DlistSellNoVty { get; } = new List<string> { "BuyOnePic", "BuyOneAmount", "BuyAmount" };
    }

    public class SnapShotCaches
    {
        public static SnapShotCaches Instance { get; } = new SnapShotCaches();

        /// <summary>Products by market code.</summary>
        public Dictionary<string, ObservableCollection<CCERStock>> AllmarketStockList { get; } = new Dictionary<string, ObservableCollection<CCERStock>>();

        /// <summary>Plate code to plate name, by market code.</summary>
        public Dictionary<string, Dictionary<string, string>> AllplateDic { get; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Products by plate code.</summary>
        public Dictionary<string, ObservableCollection<CCERStock>> AllsnapshotList { get; } = new Dictionary<string, ObservableCollection<CCERStock>>();

        public List<MarketInfo> AllmarketList { get; } = new List<MarketInfo>();

        public ObservableCollection<Stock> AllstockInfoList { get; } = new ObservableCollection<Stock>();

        public List<string> MarketList { get; set; } = new List<string>();

        public ConcurrentDictionary<string, ObservableCollection<CCERStock>> m_marketStockList { get; set; } = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();

        public ConcurrentDictionary<string, ObservableCollection<CCERStock>> m_snapshotList { get; set; } = new ConcurrentDictionary<string, ObservableCollection<CCERStock>>();

        public List<MarketInfo> m_marketList { get; set; } = new List<MarketInfo>();

        public Dictionary<string, Dictionary<string, string>> m_plateDic { get; set; } = new Dictionary<string, Dictionary<string, string>>();

        public string GetMarketName(string mic)
        {
            return AllmarketList.FirstOrDefault(m => m.FinanceMic == mic)?.FinanceName;
        }

        /// <summary>Writes a quote onto a product row, with the levels and the figures derived from them.</summary>
        public void copy(Stock stock, SpotData spot)
        {
            List<PriceLevel> bids = spot.BidGroup ?? new List<PriceLevel>();
            List<PriceLevel> offers = spot.OfferGroup ?? new List<PriceLevel>();
            stock.DateTime = spot.DateTime;
            stock.LastPx = spot.LastPx;
            stock.PreclosePrice = spot.PreclosePrice;
            stock.OpenPrice = spot.OpenPrice;
            stock.HighPrice = spot.HighPrice;
            stock.LowPrice = spot.LowPrice;
            stock.UpPrice = spot.UpPrice;
            stock.DownPrice = spot.DownPrice;
            stock.BusinessAmount = spot.BusinessAmount;
            stock.BusinessBalance = spot.BusinessBalance;
            stock.BidGroup = bids;
            stock.OfferGroup = offers;
            stock.BuyOnePic = Level(bids, 0).Price;
            stock.BuyTwoPic = Level(bids, 1).Price;
            stock.BuyThreePic = Level(bids, 2).Price;
            stock.BuyFourPic = Level(bids, 3).Price;
            stock.BuyFivePic = Level(bids, 4).Price;
            stock.BuyOneAmount = Level(bids, 0).Amount;
            stock.BuyTwoAmount = Level(bids, 1).Amount;
            stock.BuyThreeAmount = Level(bids, 2).Amount;
            stock.BuyFourAmount = Level(bids, 3).Amount;
            stock.BuyFiveAmount = Level(bids, 4).Amount;
            stock.SellOnePic = Level(offers, 0).Price;
            stock.SellTwoPic = Level(offers, 1).Price;
            stock.SellThreePic = Level(offers, 2).Price;
            stock.SellFourPic = Level(offers, 3).Price;
            stock.SellFivePic = Level(offers, 4).Price;
            stock.SellOneAmount = Level(offers, 0).Amount;
            stock.SellTwoAmount = Level(offers, 1).Amount;
            stock.SellThreeAmount = Level(offers, 2).Amount;
            stock.SellFourAmount = Level(offers, 3).Amount;
            stock.SellFiveAmount = Level(offers, 4).Amount;
            stock.BuyPic = stock.BuyOnePic;
            stock.SellPic = stock.SellOnePic;
            stock.BuyAmount = spot.buysize;
            stock.SellAmount = spot.sellsize;
            stock.EntrustDiff = spot.buysize - spot.sellsize;
            stock.EntrustRate = spot.buysize + spot.sellsize == 0 ? 0 : Math.Round((spot.buysize - spot.sellsize) * 100 / (spot.buysize + spot.sellsize), 2);
            stock.PxChange = spot.PreclosePrice == 0 ? 0 : spot.LastPx - spot.PreclosePrice;
            stock.PxChangeRate = spot.PreclosePrice == 0 ? 0 : Math.Round(stock.PxChange * 100 / spot.PreclosePrice, 2);
            stock.Amplitude = spot.PreclosePrice == 0 ? 0 : Math.Round((spot.HighPrice - spot.LowPrice) * 100 / spot.PreclosePrice, 2);
            stock.WavgPx = spot.BusinessAmount == 0 ? 0 : Math.Round(spot.BusinessBalance / spot.BusinessAmount, 2);
        }

        private static PriceLevel Level(List<PriceLevel> levels, int index)
        {
            return index < levels.Count ? levels[index] : new PriceLevel();
        }
    }
}
