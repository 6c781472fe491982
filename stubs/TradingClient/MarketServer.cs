// Stand-in for the quote and trading servers' market: products, their quotes and their open
// buy and sell orders, loaded from market.json. The quote server (H5ServiceCaller) and the
// trading server (T2Service, T2Operate) answer from it; Load also fills the client caches the
// way the client does after it connects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using COM.Model;
using DB.Database;
using H5SDK.Connection;
using Hundsun.Framework.H5Common;
using Hundsun.Framework.H5Service;

namespace TradingClient
{
    public class OrderDef
    {
        public long No { get; set; }
        public int Bs { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
        public decimal Done { get; set; }
        public int Time { get; set; }
        public string Account { get; set; }
        /// <summary>The entrust way (entrust_ts) as the trading server sends it.</summary>
        public string Ts { get; set; }

        public decimal Remain
        {
            get { return Amount - Done; }
        }
    }

    public class ProductDef
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Plate { get; set; }
        public string Area { get; set; }
        public string Project { get; set; }
        public string IssuedYear { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public decimal PreClose { get; set; }
        public decimal Open { get; set; }
        public decimal High { get; set; }
        public decimal Low { get; set; }
        public decimal Last { get; set; }
        public decimal Volume { get; set; }
        public decimal Balance { get; set; }
        public decimal UpLimit { get; set; }
        public decimal DownLimit { get; set; }
        public int CrossDelist { get; set; }
        public List<OrderDef> Orders { get; set; } = new List<OrderDef>();

        public string Market
        {
            get { return Plate.Split('.')[0]; }
        }
    }

    public class SectionDef
    {
        public int Open { get; set; }
        public int Close { get; set; }
    }

    public class MarketDef
    {
        public string Mic { get; set; }
        public string Name { get; set; }
        public int MarketNo { get; set; }
        public List<SectionDef> TradeSections { get; set; } = new List<SectionDef>();
        public List<CodeName> Plates { get; set; } = new List<CodeName>();
    }

    public class BoardDef
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string MarketPlate { get; set; }
        public int Sort { get; set; }
        public List<string> Products { get; set; } = new List<string>();
    }

    public class MarketFile
    {
        public string UserId { get; set; }
        public string RootUserId { get; set; }
        public int MarketStatus { get; set; }
        public List<CodeName> Areas { get; set; } = new List<CodeName>();
        public List<CodeName> Projects { get; set; } = new List<CodeName>();
        public List<MarketDef> Markets { get; set; } = new List<MarketDef>();
        public List<BoardDef> SystemBoards { get; set; } = new List<BoardDef>();
        public List<BoardDef> CustomBoards { get; set; } = new List<BoardDef>();
        public List<ProductDef> Products { get; set; } = new List<ProductDef>();
    }

    public static class MarketServer
    {
        private static readonly object sync = new object();

        /// <summary>The market as the servers hold it.</summary>
        public static MarketFile Market { get; private set; } = new MarketFile();

        /// <summary>Raised with a product code after its quote or orders change.</summary>
        public static event Action<string> QuoteChanged;

        /// <summary>The market file beside the stand-in assembly.</summary>
        public static string DefaultPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "market.json"); }
        }

        /// <summary>Loads the market and fills the client caches from it.</summary>
        public static void Load(string path)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            Market = JsonSerializer.Deserialize<MarketFile>(File.ReadAllText(path), options);
            FillClientCaches();
        }

        public static ProductDef Product(string code)
        {
            return Market.Products.FirstOrDefault(p => p.Code == code);
        }

        /// <summary>The user's custom board, or null.</summary>
        public static BoardDef CustomBoard(string userId, string boardId)
        {
            return userId == Market.UserId ? Market.CustomBoards.FirstOrDefault(b => b.Id == boardId) : null;
        }

        public static MarketDef MarketOf(string mic)
        {
            return Market.Markets.FirstOrDefault(m => m.Mic == mic);
        }

        /// <summary>Open orders of one side, best price first, earliest first at one price.</summary>
        public static List<OrderDef> OpenOrders(ProductDef product, int bs)
        {
            lock (sync)
            {
                IEnumerable<OrderDef> orders = product.Orders.Where(o => o.Bs == bs && o.Remain > 0);
                IOrderedEnumerable<OrderDef> byPrice = bs == 1 ? orders.OrderByDescending(o => o.Price) : orders.OrderBy(o => o.Price);
                return byPrice.ThenBy(o => o.Time).ToList();
            }
        }

        /// <summary>Takes (delists) part of an open order at its price; the trade moves the last price.</summary>
        public static bool TakeOrder(string code, long orderNo, decimal amount)
        {
            ProductDef product = Product(code);
            lock (sync)
            {
                OrderDef order = product?.Orders.FirstOrDefault(o => o.No == orderNo);
                if (order == null || amount <= 0 || amount > order.Remain)
                {
                    return false;
                }
                order.Done += amount;
                product.Last = order.Price;
                product.High = Math.Max(product.High, order.Price);
                product.Low = product.Low == 0 ? order.Price : Math.Min(product.Low, order.Price);
                product.Volume += amount;
                product.Balance += amount * order.Price;
            }
            QuoteChanged?.Invoke(code);
            return true;
        }

        private static void FillClientCaches()
        {
            SnapShotCaches caches = SnapShotCaches.Instance;
            caches.AllmarketStockList.Clear();
            caches.AllplateDic.Clear();
            caches.AllsnapshotList.Clear();
            caches.AllmarketList.Clear();
            caches.AllstockInfoList.Clear();
            H5CommonData.MicMarketNoDic.Clear();
            foreach (MarketDef market in Market.Markets)
            {
                H5CommonData.MicMarketNoDic[market.Mic] = market.MarketNo;
                caches.AllmarketList.Add(new MarketInfo
                {
                    FinanceMic = market.Mic,
                    FinanceName = market.Name,
                    HQTypeGroup = new List<HQType>
                    {
                        new HQType { TradeSectionGroup = market.TradeSections.Select(s => new TradeSection { OpenMin = s.Open, CloseMin = s.Close }).ToList() }
                    }
                });
                caches.AllmarketStockList[market.Mic] = new ObservableCollection<CCERStock>();
                caches.AllplateDic[market.Mic] = market.Plates.ToDictionary(p => p.Code, p => p.ShowName);
                foreach (CodeName plate in market.Plates)
                {
                    caches.AllsnapshotList[plate.Code] = new ObservableCollection<CCERStock>();
                }
            }

            GlobalData.T2StockInfoList = new List<CCERStock>();
            foreach (ProductDef product in Market.Products)
            {
                CCERStock stock = NewStock(product);
                caches.AllmarketStockList[product.Market].Add(stock);
                caches.AllsnapshotList[product.Plate].Add(stock);
                caches.AllstockInfoList.Add(stock);
                GlobalData.T2StockInfoList.Add(NewStock(product));
            }

            GlobalData.UserId = Market.UserId;
            GlobalData.RootUserId = Market.RootUserId;
            GlobalData.marketStatus = Market.MarketStatus;
            GlobalData.AllCDList = new Dictionary<string, ObservableCollection<CodeName>>
            {
                { "CCERArea", new ObservableCollection<CodeName>(Market.Areas) },
                { "CCERProject", new ObservableCollection<CodeName>(Market.Projects) }
            };

            Database.SystemBoardList.Clear();
            Database.AllBlockGroupList.Clear();
            foreach (BoardDef def in Market.SystemBoards)
            {
                Board board = NewBoard(def, "SS");
                Database.SystemBoardList[def.Id] = board;
                if (!Database.AllBlockGroupList.TryGetValue(def.MarketPlate, out BoardGroup group))
                {
                    group = new BoardGroup { BoardGroupName = def.Group };
                    Database.AllBlockGroupList[def.MarketPlate] = group;
                }
                group.BoardList.Add(board);
            }
            // The user's custom boards are the user's watchlists.
            Database.OptionBoardList.Clear();
            Database.OptionStockList.Clear();
            foreach (BoardDef def in Market.CustomBoards)
            {
                Board board = NewBoard(def, "CS");
                Database.OptionBoardList[def.Id] = board;
                Database.OptionStockList[def.Name] = new ObservableCollection<CCERStock>(board.StockList);
            }

            // The caches hold each product's snapshot and follow its changes.
            foreach (ProductDef product in Market.Products)
            {
                RefreshCache(product.Code);
            }
            QuoteChanged -= RefreshCache;
            QuoteChanged += RefreshCache;
        }

        private static void RefreshCache(string code)
        {
            ProductDef product = Product(code);
            SpotData spot = H5ServiceCaller.GetSpotQuoteOne(code, MarketOf(product.Market).MarketNo);
            foreach (Stock stock in SnapShotCaches.Instance.AllstockInfoList.Where(s => s.ProdCode == code))
            {
                SnapShotCaches.Instance.copy(stock, spot);
            }
        }

        private static Board NewBoard(BoardDef def, string type)
        {
            Board board = new Board
            {
                BoardId = def.Id,
                BoardName = def.Name,
                BoardCode = def.Id,
                BoardSort = def.Sort,
                BoardType = type,
                MarketCode = def.MarketPlate.Split('.')[0],
                HqTypeCode = def.MarketPlate
            };
            foreach (string code in def.Products)
            {
                CCERStock stock = SnapShotCaches.Instance.AllstockInfoList.OfType<CCERStock>().FirstOrDefault(s => s.ProdCode == code);
                if (stock != null)
                {
                    board.StockList.Add(stock);
                }
            }
            return board;
        }

        private static CCERStock NewStock(ProductDef product)
        {
            CodeName area = Market.Areas.FirstOrDefault(a => a.Code == product.Area);
            CodeName project = Market.Projects.FirstOrDefault(p => p.Code == product.Project);
            return new CCERStock
            {
                ProdCode = product.Code,
                ProdName = product.Name,
                HqTypeCode = product.Plate,
                AreaCode = product.Area,
                AreaName = area?.ShowName,
                ProjectType = product.Project,
                ProjectTypeName = project?.ShowName,
                IssuedYear = product.IssuedYear,
                StartDate = product.StartDate,
                EndDate = product.EndDate,
                Issue_Date = product.StartDate,
                UpPrice4List = product.UpLimit,
                DownPrice4List = product.DownLimit
            };
        }
    }
}
