// Stand-in for the trading server reached through Eirt.Continuous.T2 / COM.T2: each query builds
// its table from the in-memory market and answers through the callback on a worker thread, as
// the server's reply would arrive.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using DB.Database;
using HSUCF.Communication;
using TradingClient;

namespace HSUCF.Communication
{
    public interface IT2ESBMessage
    {
    }
}

namespace Eirt.Continuous.T2
{
    public delegate void T2Callback(IT2ESBMessage esbmsg, DataTable dataTable);

    internal class T2ESBMessage : IT2ESBMessage
    {
    }

    public static class T2Service
    {
        /// <summary>Buy and sell listing statistics per product (prices in fen).</summary>
        public static bool QueryQuotaInfo(T2Callback callback)
        {
            DataTable table = new DataTable("313742");
            foreach (string column in new[] { "goods_code" })
            {
                table.Columns.Add(column, typeof(string));
            }
            foreach (string side in new[] { "buy", "sell" })
            {
                table.Columns.Add(side + "_bot_quota_price", typeof(decimal));
                table.Columns.Add(side + "_bot_quota_amount", typeof(decimal));
                table.Columns.Add(side + "_top_quota_price", typeof(decimal));
                table.Columns.Add(side + "_top_quota_amount", typeof(decimal));
                table.Columns.Add(side + "_quota_amount", typeof(decimal));
            }
            foreach (ProductDef product in MarketServer.Market.Products)
            {
                DataRow row = table.NewRow();
                row["goods_code"] = product.Code;
                FillSide(row, "buy", MarketServer.OpenOrders(product, 1));
                FillSide(row, "sell", MarketServer.OpenOrders(product, 2));
                table.Rows.Add(row);
            }
            return Answer(table, callback);
        }

        /// <summary>Today's open orders of one product and direction (1 buy, 2 sell).</summary>
        public static bool QueryTodayOrder(T2Callback callback, int requestNo, int direction, string prodCode)
        {
            ProductDef product = MarketServer.Product(prodCode);
            if (product == null)
            {
                return false;
            }
            DataTable table = new DataTable("305633");
            foreach (string column in new[] { "market_id", "trade_account", "entrust_no", "entrust_time", "entrust_ts", "entrust_bs", "goods_code", "goods_name", "entrust_status" })
            {
                table.Columns.Add(column, typeof(string));
            }
            foreach (string column in new[] { "entrust_price_t", "entrust_amount_h", "business_amount_h" })
            {
                table.Columns.Add(column, typeof(decimal));
            }
            foreach (OrderDef order in MarketServer.OpenOrders(product, direction))
            {
                DataRow row = table.NewRow();
                row["market_id"] = product.Market;
                row["trade_account"] = order.Account;
                row["entrust_no"] = order.No.ToString();
                row["entrust_time"] = order.Time.ToString();
                row["entrust_ts"] = order.Ts;
                row["entrust_bs"] = order.Bs.ToString();
                row["goods_code"] = product.Code;
                row["goods_name"] = product.Name;
                row["entrust_status"] = order.Done > 0 ? "7" : "2";
                row["entrust_price_t"] = order.Price;
                row["entrust_amount_h"] = order.Amount;
                row["business_amount_h"] = order.Done;
                table.Rows.Add(row);
            }
            return Answer(table, callback);
        }

        /// <summary>Whether the product allows cross delisting (value 1) or not (0).</summary>
        public static bool GetGoodsInfo2(string prodCode, out int value)
        {
            ProductDef product = prodCode == null ? null : MarketServer.Product(prodCode);
            value = product?.CrossDelist ?? 0;
            return product != null;
        }

        private static void FillSide(DataRow row, string side, List<OrderDef> orders)
        {
            if (orders.Count == 0)
            {
                foreach (string column in new[] { "_bot_quota_price", "_bot_quota_amount", "_top_quota_price", "_top_quota_amount", "_quota_amount" })
                {
                    row[side + column] = 0m;
                }
                return;
            }
            decimal bottom = orders.Min(o => o.Price);
            decimal top = orders.Max(o => o.Price);
            row[side + "_bot_quota_price"] = bottom * 100;
            row[side + "_bot_quota_amount"] = orders.Where(o => o.Price == bottom).Sum(o => o.Remain);
            row[side + "_top_quota_price"] = top * 100;
            row[side + "_top_quota_amount"] = orders.Where(o => o.Price == top).Sum(o => o.Remain);
            row[side + "_quota_amount"] = orders.Sum(o => o.Remain);
        }

        private static bool Answer(DataTable table, T2Callback callback)
        {
            ThreadPool.QueueUserWorkItem(_ => callback(new T2ESBMessage(), table));
            return true;
        }
    }

    /// <summary>Reads the server's table cells; a missing or empty cell gives the default.</summary>
    public static class FormatterHelper
    {
        public static string GetColStringValue(DataTable dt, DataRow row, string col)
        {
            return dt.Columns.Contains(col) && row[col] != DBNull.Value ? row[col].ToString() : string.Empty;
        }

        public static decimal GetColDecimalValue(DataTable dt, DataRow row, string col)
        {
            return dt.Columns.Contains(col) && decimal.TryParse(Convert.ToString(row[col]), out decimal value) ? value : 0m;
        }

        /// <summary>A server time such as 93105 (HHmmss) as "09:31:05".</summary>
        public static string DealTime(string time)
        {
            return int.TryParse(time, out int value) ? string.Format("{0:00}:{1:00}:{2:00}", value / 10000, value / 100 % 100, value % 100) : time;
        }
    }
}

namespace COM.T2
{
    /// <summary>The user's custom boards on the trading server.</summary>
    public static class T2Operate
    {
        public static bool RenameUserCustomBoard(string userId, string boardId, string newName, ref string outMsg)
        {
            BoardDef board = MarketServer.CustomBoard(userId, boardId);
            if (board == null)
            {
                outMsg = "板块不存在";
                return false;
            }
            board.Name = newName;
            return true;
        }

        public static bool RemoveUserCustomBoard(string userId, string boardId, ref string outMsg)
        {
            BoardDef board = MarketServer.CustomBoard(userId, boardId);
            if (board == null)
            {
                outMsg = "板块不存在";
                return false;
            }
            MarketServer.Market.CustomBoards.Remove(board);
            return true;
        }

        /// <summary>Creates a board; its new id, or null when it cannot be made.</summary>
        public static string AddUserCustomBoard(string userId, string rootUserId, string name, int sort, ref string outMsg)
        {
            if (userId != MarketServer.Market.UserId || MarketServer.Market.CustomBoards.Any(b => b.Name == name))
            {
                outMsg = "板块名称已存在";
                return null;
            }
            string id = "CB" + (MarketServer.Market.CustomBoards.Count + 1).ToString("00");
            while (MarketServer.Market.CustomBoards.Any(b => b.Id == id))
            {
                id += "0";
            }
            MarketServer.Market.CustomBoards.Add(new BoardDef { Id = id, Name = name, Sort = sort, MarketPlate = MarketServer.Market.Markets[0].Mic + ".OTH" });
            return id;
        }

        /// <summary>Takes the product off the board (one added on the client only is not on it); false for an unknown board.</summary>
        public static bool RemoveStockUserCustomBoard(string userId, string boardId, string boardCode, string prodCode, ref string boardIdOut)
        {
            BoardDef board = MarketServer.CustomBoard(userId, boardId);
            if (board == null)
            {
                return false;
            }
            board.Products.Remove(prodCode);
            boardIdOut = board.Id;
            return true;
        }
    }

    public static class T2Helper
    {
        private static readonly Dictionary<string, string> Directions = new Dictionary<string, string> { { "1", "买入" }, { "2", "卖出" } };
        private static readonly Dictionary<string, string> Statuses = new Dictionary<string, string> { { "2", "已报" }, { "7", "部成" }, { "8", "已成" } };

        /// <summary>Turns the code columns of a reply into their display text.</summary>
        public static void ChangeCMDDateTable(int funcNo, DataTable dt)
        {
            if (dt == null || funcNo != 305633)
            {
                return;
            }
            foreach (DataRow row in dt.Rows)
            {
                Translate(row, "entrust_bs", Directions);
                Translate(row, "entrust_status", Statuses);
            }
        }

        private static void Translate(DataRow row, string column, Dictionary<string, string> names)
        {
            if (row.Table.Columns.Contains(column) && names.TryGetValue(Convert.ToString(row[column]), out string name))
            {
                row[column] = name;
            }
        }
    }
}
