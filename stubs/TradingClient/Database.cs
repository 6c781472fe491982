// Stand-in for the client's in-memory store DB.Database.Database: the current product, the
// watchlists and boards, and the menu the client shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using COM.Model;

namespace DB.Database
{
    public class BoardGroup
    {
        public string BoardGroupName { get; set; }

        public List<Board> BoardList { get; set; } = new List<Board>();
    }

    /// <summary>A system or custom board (a named list of products of one market).</summary>
    public class Board
    {
        public string BoardId { get; set; }

        public string BoardName { get; set; }

        public string BoardCode { get; set; }

        public int BoardSort { get; set; }

        public string BoardType { get; set; }

        public string MarketCode { get; set; }

        public string HqTypeCode { get; set; }

        public ObservableCollection<CCERStock> StockList { get; set; } = new ObservableCollection<CCERStock>();
    }

    public static class Database
    {
        private static CCERStock quoteStock;

        /// <summary>Raised when the current product changes.</summary>
        public static event Action<Stock, EventArgs> OnQuoteStockChangeEvent;

        /// <summary>The current product; setting another one raises OnQuoteStockChangeEvent, clearing it raises nothing.</summary>
        public static CCERStock QuoteStock
        {
            get { return quoteStock; }
            set
            {
                if (ReferenceEquals(quoteStock, value))
                {
                    return;
                }
                quoteStock = value;
                if (value != null)
                {
                    OnQuoteStockChangeEvent?.Invoke(value, EventArgs.Empty);
                }
            }
        }

        public static int CurMainMenuID { get; set; }

        public static int BrowserMarketID { get; set; }

        /// <summary>Watchlists by plate name.</summary>
        public static Dictionary<string, ObservableCollection<CCERStock>> OptionStockList { get; set; } = new Dictionary<string, ObservableCollection<CCERStock>>();

        /// <summary>Custom boards by board id.</summary>
        public static Dictionary<string, Board> OptionBoardList { get; set; } = new Dictionary<string, Board>();

        /// <summary>System boards by plate code.</summary>
        public static Dictionary<string, Board> SystemBoardList { get; set; } = new Dictionary<string, Board>();

        public static Dictionary<string, IEnumerable<CCERStock>> SystemStockList { get; set; } = new Dictionary<string, IEnumerable<CCERStock>>();

        /// <summary>System board groups by market plate code ("mic.x").</summary>
        public static Dictionary<string, BoardGroup> AllBlockGroupList { get; set; } = new Dictionary<string, BoardGroup>();

        public static List<CCERStock> AllStockList { get; set; } = new List<CCERStock>();

        /// <summary>The products opened in the client's product tabs.</summary>
        public static ObservableCollection<Stock> GlobalTabs { get; } = new ObservableCollection<Stock>();

        public static void SetQuoteStock(Stock stock, string caller, bool flag)
        {
            QuoteStock = (CCERStock)stock;
        }

        /// <summary>Opens the product in the client's tabs and makes it current.</summary>
        public static void AddStockToGlobalTabs(Stock stock, string caller)
        {
            if (!GlobalTabs.Any(s => s.ProdCode == stock.ProdCode))
            {
                GlobalTabs.Add(stock);
            }
            SetQuoteStock(stock, caller, true);
        }
    }
}
