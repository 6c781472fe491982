/*
 * Covers the quotation screen as two cooperating view models. QuotationGridViewModel turns a menu
 * id into markets, plates and watchlist tabs and answers SelectStockCodeList for a chosen entry.
 * MarketDGViewModel takes that list as StockSourceBefSort and builds the shown rows in
 * CreateSourceData. Building the rows also sets the current product in Database.QuoteStock: it
 * keeps the selected product where the new list has it and falls back to the first row otherwise.
 * Further tests cover quote subscriptions driven by MarketServer.TakeOrder, removal from a
 * watchlist and the export table.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using COM.Model;
using DB.Database;
using H5SDK.QuotaModule.Control.ViewModel;
using TradingClient;
using Xunit;

namespace H5SDK.QuotaModule.Tests
{
    /// <summary>The quotation screen's logic: QuotationGridViewModel behind the menu, MarketDGViewModel behind the grid.</summary>
    public class QuotationGridTests
    {
        public QuotationGridTests()
        {
            Host.Start();
        }

        private static QuotationGridViewModel Screen(int menuId)
        {
            // MenuId is set and also passed to InitialQuotationData, with SetCurrentSourceData
            // after it, in the order the screen calls them.
            QuotationGridViewModel screen = new QuotationGridViewModel { MenuId = menuId };
            screen.InitialQuotationData(menuId);
            screen.SetCurrentSourceData();
            return screen;
        }

        /// <summary>A grid filled as choosing a menu entry fills it.</summary>
        private static MarketDGViewModel Grid(List<CCERStock> source)
        {
            MarketDGViewModel grid = new MarketDGViewModel { StockSourceBefSort = source };
            grid.CreateSourceData();
            return grid;
        }

        private static string[] Codes(IEnumerable<Stock> rows)
        {
            // Unlike the other test classes, this keeps the grid's row order, because some tests
            // check it.
            return rows.Select(s => s.ProdCode).ToArray();
        }

        [Fact]
        public void MenuHoldsTheMarketsOfItsMenuIdAndTheFirstEntryFillsTheGrid()
        {
            QuotationGridViewModel screen = Screen(11112);

            // Only the CEA market belongs to menu 11112, and plateDic maps it to its plate keys in
            // order.
            Assert.Equal(new[] { "CEA" }, screen.MarketList);
            Assert.Equal(new[] { "CEA.GEN", "CEA.INDEX" }, screen.plateDic["CEA"].Keys);
            // The tabs are the two stored watchlist plates followed by the plate-management entry.
            Assert.Equal(new[] { Host.Watchlist, "关注减排", screen.str_optPlateManage }, screen.OptionalTabItems);
            // The first entry (all markets) lists the plates' products, index plates left out.
            Assert.Equal(new[] { "CEA2501", "CEA2401" }, Codes(Grid(screen.SelectStockCodeList("ALL", "")).StockDataSource));
        }

        [Fact]
        public void AllMarketsMenuTakesEveryMarket()
        {
            // 11116 takes both markets, and AllStockList then holds seven products: four CCER and
            // three CEA, CEAIDX included.
            QuotationGridViewModel screen = Screen(11116);

            Assert.Equal(new[] { "CCER", "CEA" }, screen.plateDic.Keys.OrderBy(k => k));
            Assert.Equal(7, Database.AllStockList.Count);
        }

        [Fact]
        public void ChoosingAPlateOrWatchlistFillsTheGridAndMakesTheSelectedRowCurrent()
        {
            QuotationGridViewModel screen = Screen(11111);

            // No row was selected yet, so the first row, CCER1001, becomes current.
            MarketDGViewModel grid = Grid(screen.SelectStockCodeList("林业碳汇", "CCER.FOR"));
            Assert.Equal(new[] { "CCER1001", "CCER1003" }, Codes(grid.StockDataSource));
            Assert.Same(Host.Stock("CCER1001"), Database.QuoteStock);

            // The selected product is still listed in the watchlist, so it stays selected.
            grid.StockSourceBefSort = screen.SelectStockCodeList(Host.Watchlist, "");
            grid.CreateSourceData();
            Assert.Equal(new[] { "CCER1001", "CEA2401" }, Codes(grid.StockDataSource));
            Assert.Equal("CCER1001", grid.DataGridSelectItem.ProdCode);

            // A market chosen by its name; the selected product is not in it, so the first row is.
            grid.StockSourceBefSort = screen.SelectStockCodeList("碳排放配额");
            grid.CreateSourceData();
            // Unlike the all-markets entry, a market chosen by name keeps its index product
            // CEAIDX.
            Assert.Equal(new[] { "CEA2401", "CEA2501", "CEAIDX" }, Codes(grid.StockDataSource));
            Assert.Same(Host.Stock("CEA2401"), Database.QuoteStock);
        }

        [Fact]
        public void PushedQuoteUpdatesTheSubscribedRowsOnly()
        {
            QuotationGridViewModel screen = Screen(11111);
            MarketDGViewModel before = Grid(screen.SelectStockCodeList(Host.Watchlist, ""));
            // Only DisplayStocks are subscribed, so the visible rows are added to it by hand
            // first.
            before.DisplayStocks.AddRange(before.StockDataSource);
            before.SubScribeDisplayStocks();
            CCERStock row = before.StockDataSource[0];
            // Waiting for the first push (63.40) keeps it from being mistaken for the trade's
            // result: taking 100 from order 4 moves the last price to 63.60.
            Host.WaitFor(() => row.IsSubScribe && row.LastPx == 63.40m);

            MarketServer.TakeOrder("CCER1001", 4, 100);
            Host.WaitFor(() => row.LastPx == 63.60m);

            // Another entry chosen: the old rows are unsubscribed, the new ones follow the pushes.
            before.UnSubScribeDisplayStocks();
            MarketDGViewModel after = Grid(screen.SelectStockCodeList("林业碳汇", "CCER.FOR"));
            after.DisplayStocks.AddRange(after.StockDataSource);
            after.SubScribeDisplayStocks();
            Host.WaitFor(() => after.StockDataSource[0].IsSubScribe);
            MarketServer.TakeOrder("CCER1001", 5, 100);
            Host.WaitFor(() => after.StockDataSource[0].LastPx == 64.10m);
            // The old row keeps 63.60 after the second trade, showing that it no longer receives
            // pushes.
            Assert.Equal(63.60m, row.LastPx);
        }

        [Fact]
        public void RemovedWatchlistProductStaysOutWhenTheRowsAreRebuilt()
        {
            QuotationGridViewModel screen = Screen(11111);
            MarketDGViewModel grid = Grid(screen.SelectStockCodeList(Host.Watchlist, ""));

            // After CEA2401 is removed, a rebuild from StockSourceBefSort shows only CCER1001, so
            // the removal reached the source list as well.
            grid.RemoveOptionalStock(Database.OptionStockList[Host.Watchlist].First(s => s.ProdCode == "CEA2401"));
            // Cancelling or re-applying a sort rebuilds the rows from StockSourceBefSort.
            grid.CreateSourceData();

            Assert.Equal(new[] { "CCER1001" }, Codes(grid.StockDataSource));
        }

        [Fact]
        public void SelectedProductStaysSelectedWhereTheNextEntryListsIt()
        {
            QuotationGridViewModel screen = Screen(11111);
            MarketDGViewModel grid = Grid(screen.SelectStockCodeList(Host.Watchlist, ""));
            // Row 1 of the watchlist is CEA2401.
            grid.DataGridSelectItem = grid.StockDataSource[1];

            // The market lists CEA2401 first: the selected row object is rewritten with another product.
            grid.StockSourceBefSort = screen.SelectStockCodeList("碳排放配额");
            grid.CreateSourceData();

            // The selection follows the product, not the row index: CEA2401 moved from row 1 to
            // row 0.
            Assert.Equal("CEA2401", grid.DataGridSelectItem.ProdCode);
            Assert.Same(Host.Stock("CEA2401"), Database.QuoteStock);
        }

        [Fact]
        public void SubscribingAProductOfAnUnknownMarketLeavesItUnsubscribed()
        {
            MarketDGViewModel grid = new MarketDGViewModel();
            // A market code the server does not know makes that subscription fail, and the known
            // product subscribed next must still complete.
            CCERStock unknown = new CCERStock { ProdCode = "NOSUCH", HqTypeCode = "NOSUCH.GEN" };
            CCERStock known = new CCERStock { ProdCode = "CEA2401", HqTypeCode = Host.Stock("CEA2401").HqTypeCode };

            // Without a catch in the pool work item the unknown market ends the whole process.
            grid.SubScribeStock(unknown);
            grid.SubScribeStock(known);

            Host.WaitFor(() => known.IsSubScribe);
            Assert.False(unknown.IsSubScribe);
            // Unsubscribed so that no later push reaches this row after the test.
            grid.UnSubScribeStock(known);
        }

        [Fact]
        public void ExportTableHasTheVisibleColumnsAndOneRowPerProduct()
        {
            QuotationGridViewModel screen = Screen(11111);
            // SaleDatagrid picks the column set whose ssDataGrid headers the export uses as its
            // column names.
            screen.ChangeColumnHeader("SaleDatagrid");
            List<Stock> rows = new List<Stock>(screen.SelectStockCodeList("林业碳汇", "CCER.FOR"));

            DataTable table = screen.GetSaveFileStocks("林业碳汇", rows);

            Assert.Equal(screen.QuotationCol.GetDatagrid("ssDataGrid").LstCols.Select(c => c.Header), table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Cells are strings: the row number from 1, then the code and the name.
            Assert.Equal(new object[] { "2", "CCER1003", "广东红树林营造" }, table.Rows[1].ItemArray.Take(3));
            // The change rate is written with a percent sign appended.
            Assert.Equal(Host.Stock("CCER1001").PxChangeRate + "%", table.Rows[0]["涨幅"]);
        }

        [Fact]
        public void ExportWritesAnUnsetNameAsAnEmptyCell()
        {
            QuotationGridViewModel screen = Screen(11111);
            screen.ChangeColumnHeader("SaleDatagrid");

            // A product with only a code set: its name comes out as an empty string, not a null
            // cell.
            DataTable table = screen.GetSaveFileStocks("新品", new List<Stock> { new CCERStock { ProdCode = "CCER9001" } });

            Assert.Equal(new object[] { "1", "CCER9001", "" }, table.Rows[0].ItemArray.Take(3));
        }
    }
}
