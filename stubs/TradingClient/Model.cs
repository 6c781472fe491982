// Stand-in for the client's COM.Model data classes: products with their quote fields, market
// belongings, boards, order rows and the client's global lists.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace COM.Model
{
    /// <summary>Base of the row models: values kept by property name, each set raising PropertyChanged.</summary>
    public abstract class NotifyModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>([CallerMemberName] string name = null)
        {
            lock (values)
            {
                return values.TryGetValue(name, out object value) ? (T)value : default(T);
            }
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (values)
            {
                values[name] = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>One price level of a product's bid or offer side.</summary>
    public class PriceLevel
    {
        public decimal Price { get; set; }

        public decimal Amount { get; set; }
    }

    [XmlInclude(typeof(CCERStock))]
    public class Stock : NotifyModel
    {
        public string ProdCode { get => Get<string>(); set => Set(value); }
        public string ProdName { get => Get<string>(); set => Set(value); }
        public string HqTypeCode { get => Get<string>(); set => Set(value); }
        public bool IsSubScribe { get => Get<bool>(); set => Set(value); }
        public int Order { get => Get<int>(); set => Set(value); }
        public string Issue_Date { get => Get<string>(); set => Set(value); }
        public string DateTime { get => Get<string>(); set => Set(value); }
        public decimal LastPx { get => Get<decimal>(); set => Set(value); }
        public decimal PreclosePrice { get => Get<decimal>(); set => Set(value); }
        public decimal OpenPrice { get => Get<decimal>(); set => Set(value); }
        public decimal HighPrice { get => Get<decimal>(); set => Set(value); }
        public decimal LowPrice { get => Get<decimal>(); set => Set(value); }
        public decimal PxChange { get => Get<decimal>(); set => Set(value); }
        public decimal PxChangeRate { get => Get<decimal>(); set => Set(value); }
        public decimal Amplitude { get => Get<decimal>(); set => Set(value); }
        public decimal WavgPx { get => Get<decimal>(); set => Set(value); }
        public decimal EntrustRate { get => Get<decimal>(); set => Set(value); }
        public decimal EntrustDiff { get => Get<decimal>(); set => Set(value); }
        public decimal UpPrice { get => Get<decimal>(); set => Set(value); }
        public decimal DownPrice { get => Get<decimal>(); set => Set(value); }
        public decimal PrevSettle { get => Get<decimal>(); set => Set(value); }
        public decimal BusinessAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BusinessBalance { get => Get<decimal>(); set => Set(value); }
        public decimal BusinessAmountIn { get => Get<decimal>(); set => Set(value); }
        public decimal BusinessAmountOut { get => Get<decimal>(); set => Set(value); }
        public decimal CurrenytAmount { get => Get<decimal>(); set => Set(value); }
        public decimal CirculationShares { get => Get<decimal>(); set => Set(value); }
        public decimal SharesPerHand { get => Get<decimal>(); set => Set(value); }
        public decimal PeRate { get => Get<decimal>(); set => Set(value); }
        public decimal DynPbRate { get => Get<decimal>(); set => Set(value); }
        public decimal VolRatio { get => Get<decimal>(); set => Set(value); }
        public decimal TurnOverRatio { get => Get<decimal>(); set => Set(value); }
        public decimal MarketValue { get => Get<decimal>(); set => Set(value); }
        public decimal CirculationValue { get => Get<decimal>(); set => Set(value); }
        public decimal BuyPic { get => Get<decimal>(); set => Set(value); }
        public decimal SellPic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BuyOnePic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyTwoPic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyThreePic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyFourPic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyFivePic { get => Get<decimal>(); set => Set(value); }
        public decimal SellOnePic { get => Get<decimal>(); set => Set(value); }
        public decimal SellTwoPic { get => Get<decimal>(); set => Set(value); }
        public decimal SellThreePic { get => Get<decimal>(); set => Set(value); }
        public decimal SellFourPic { get => Get<decimal>(); set => Set(value); }
        public decimal SellFivePic { get => Get<decimal>(); set => Set(value); }
        public decimal BuyOneAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BuyTwoAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BuyThreeAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BuyFourAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BuyFiveAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellOneAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellTwoAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellThreeAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellFourAmount { get => Get<decimal>(); set => Set(value); }
        public decimal SellFiveAmount { get => Get<decimal>(); set => Set(value); }
        public List<PriceLevel> BidGroup { get => Get<List<PriceLevel>>(); set => Set(value); }
        public List<PriceLevel> OfferGroup { get => Get<List<PriceLevel>>(); set => Set(value); }
    }

    /// <summary>A listed product with its area, project type and issue years.</summary>
    public class CCERStock : Stock
    {
        public string AreaCode { get => Get<string>(); set => Set(value); }
        public string AreaName { get => Get<string>(); set => Set(value); }
        public string ProjectType { get => Get<string>(); set => Set(value); }
        public string ProjectTypeName { get => Get<string>(); set => Set(value); }
        public string IssuedYear { get => Get<string>(); set => Set(value); }
        public string StartDate { get => Get<string>(); set => Set(value); }
        public string EndDate { get => Get<string>(); set => Set(value); }
        public decimal UpPrice4List { get => Get<decimal>(); set => Set(value); }
        public decimal DownPrice4List { get => Get<decimal>(); set => Set(value); }
        public string ZixunContent { get => Get<string>(); set => Set(value); }
    }

    /// <summary>The market, watchlist plate and menu a quotation menu belongs to.</summary>
    public class MarketBelong
    {
        public int MenuID { get; set; }

        public string MarketCode { get; set; }

        public string PlateName { get; set; }
    }

    public static class GlobalData
    {
        public static int marketStatus { get; set; }

        public static string UserId { get; set; }

        public static string RootUserId { get; set; }

        public static bool IsStopHandleKeyboardWizard { get; set; }

        public static bool IsListingTrade { get; set; }

        public static string CurrentThemeStr { get; set; }

        public static string StrCurQuoteName { get; set; }

        public static List<CCERStock> T2StockInfoList { get; set; } = new List<CCERStock>();

        private static IList<MenuItem> allSystemBoardItem;

        /// <summary>The menu items of the system boards (made on first use).</summary>
        public static IList<MenuItem> AllSystemBoardItem
        {
            get { return allSystemBoardItem ?? (allSystemBoardItem = new List<MenuItem>()); }
        }

        public static Dictionary<string, ObservableCollection<CodeName>> AllCDList { get; set; } = new Dictionary<string, ObservableCollection<CodeName>>();

        public static MarketBelong GetMarketBelongInfo(List<MarketBelong> marketBelongList, int menuId)
        {
            return marketBelongList?.Find(m => m.MenuID == menuId);
        }

        public static T DeepCopyByXml<T>(T obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }

    /// <summary>A block of a market's block tree: sub-blocks and member products.</summary>
    public class BlockInfo
    {
        public string Name { get; set; }

        public List<BlockInfo> Children { get; set; } = new List<BlockInfo>();

        public List<BlockMber> MemChildren { get; set; } = new List<BlockMber>();
    }

    public class BlockMber
    {
        /// <summary>The member's plate code ("mic.x").</summary>
        public string marketCode { get; set; }

        public string code { get; set; }
    }

    /// <summary>A hot key handed to the screen named pluginName.</summary>
    public class MarketKey
    {
        public string pluginName { get; set; }

        public KeyEventArgs keyEvent { get; set; }

        public Key curKey { get; set; }
    }

    /// <summary>One open order of today, as the quote panel lists it.</summary>
    public class EntrustInfoModel : NotifyModel
    {
        public int Index { get => Get<int>(); set => Set(value); }
        public string MarketID { get => Get<string>(); set => Set(value); }
        public string TradeAccount { get => Get<string>(); set => Set(value); }
        public decimal EntrustPrice { get => Get<decimal>(); set => Set(value); }
        public decimal EntrustAmount { get => Get<decimal>(); set => Set(value); }
        public decimal BusinessAmount { get => Get<decimal>(); set => Set(value); }
        public decimal RemainQuantity { get => Get<decimal>(); set => Set(value); }
        public decimal EntrustNo { get => Get<decimal>(); set => Set(value); }
        public string EntrustTime { get => Get<string>(); set => Set(value); }
        public string EntrustWay { get => Get<string>(); set => Set(value); }
        public string EntrustDirection { get => Get<string>(); set => Set(value); }
        public string ProdCode { get => Get<string>(); set => Set(value); }
        public string ProdName { get => Get<string>(); set => Set(value); }
        public string EntrustStatus { get => Get<string>(); set => Set(value); }
        public bool IsCanCrossDelist { get => Get<bool>(); set => Set(value); }
    }

    /// <summary>A code and the name shown for it (areas, project types).</summary>
    public class CodeName
    {
        public string Code { get; set; }

        [JsonPropertyName("name")]
        public string ShowName { get; set; }
    }
}
