/*
 * Exercises the delist screen's view models and the watchlist window's view model without a UI
 * thread. Each test builds DelistDataGridViewModel as its Loaded handler would and asks it for the
 * product list of a tab or query. It then checks the listed codes, the current product in
 * Database.QuoteStock, pushed quote values, the sorting flag, the export table or the watchlist
 * dictionary. The view models read and write static state in Database and the market server, so
 * every test depends on the constructor's Host.Start.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using COM.Model;
using DB.Database;
using H5SDK.QuotaModule.Control.ViewModel;
using H5SDK.QuotaModule.ViewModel;
using TradingClient;
using Xunit;

namespace H5SDK.QuotaModule.Tests
{
    /// <summary>The delist screen's and the watchlist window's jobs that run without WPF.</summary>
    public class DelistDataGridTests
    {
        /// <summary>
        /// Shared by all tests as the "no filter" value for the area and project-type lists.
        /// </summary>
        private static readonly List<string> None = new List<string>();

        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one, reloading
        /// market data and clearing the current product.
        /// </summary>
        public DelistDataGridTests()
        {
            Host.Start();
        }

        /// <summary>The screen's view model as its Loaded leaves it for the delist menu.</summary>
        private static DelistDataGridViewModel Screen()
        {
            DelistDataGridViewModel viewModel = new DelistDataGridViewModel();
            // The header key picks the delist grid's column set; the export test's column count
            // depends on it.
            viewModel.ChangeColumnHeader("HangDelistDatagrid");
            viewModel.InitialQuotationData(11114);
            viewModel.SetCurrentSourceData();
            return viewModel;
        }

        /// <summary>
        /// Sorted by code, so the assertions do not depend on the order the view model returns.
        /// </summary>
        private static string[] Codes(IEnumerable<Stock> stocks)
        {
            return stocks.Select(s => s.ProdCode).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void AllMarketsTabListsTheDelistMenusProducts()
        {
            // ALL with an empty key, no lists and empty year strings narrows nothing: every
            // product of the menu is listed.
            List<CCERStock> stocks = Screen().SelectStockCodeList("ALL", "", None, None, "", "");

            Assert.Equal(new[] { "CCER1001", "CCER1002", "CCER1003", "CCER2001" }, Codes(stocks));
        }

        [Fact]
        public void QueryKeepsTheChosenAreasProjectTypesAndYears()
        {
            // The filters combine, so only two of the four products meet the areas, the project
            // types and the years together.
            List<CCERStock> stocks = Screen().SelectStockCodeList("ALL", "", new List<string> { "440000", "650000" },
                new List<string> { "02", "03", "04" }, "2022", "2023");

            Assert.Equal(new[] { "CCER1002", "CCER2001" }, Codes(stocks));
        }

        [Fact]
        public void SystemBoardTabListsTheBoardsProducts()
        {
            // The key MarketMenu_SelectionChanged builds from the board menu item's tag: type, market code, board id.
            List<CCERStock> stocks = Screen().SelectStockCodeList("南方林业", "SS.CCER.SB01.SB01", None, None, "", "");

            // Only the board's own members are listed, not every product of its market.
            Assert.Equal(new[] { "CCER1001", "CCER1003" }, Codes(stocks));
        }

        [Fact]
        public void CustomBoardTabListsTheWatchlistItsHeaderNames()
        {
            // The watchlist named by the header is listed even where it holds a product from
            // another market, such as CEA2401.
            List<CCERStock> stocks = Screen().SelectStockCodeList(Host.Watchlist, "CS.CCER.CB01", None, None, "", "");

            Assert.Equal(new[] { "CCER1001", "CEA2401" }, Codes(stocks));
        }

        [Fact]
        public void LoadedTabMakesItsFirstRowCurrentAndAGoneSelectionFallsBackToIt()
        {
            DelistDataGridViewModel screen = Screen();
            DelistCtrlViewModel rows = new DelistCtrlViewModel();
            rows.StockSourceBefSort = screen.SelectStockCodeList("南方林业", "SS.CCER.SB01.SB01", None, None, "", "");
            // With nothing selected, CreateSourceData makes the first source row current, and
            // QuoteStock is that same object rather than a copy.
            rows.CreateSourceData();
            Assert.Same(rows.StockSourceBefSort[0], Database.QuoteStock);

            // Row 1 is selected, then a one-area query replaces the source; the selected product
            // is not in the result, so the selection falls back to row 0, CCER1001.
            rows.DataGridSelectItem = rows.StockDataSource[1];
            rows.StockSourceBefSort = screen.SelectStockCodeList("ALL", "", new List<string> { "530000" }, None, "", "");
            rows.CreateSourceData();

            Assert.Same(rows.StockDataSource[0], rows.DataGridSelectItem);
            Assert.Same(Host.Stock("CCER1001"), Database.QuoteStock);
        }

        [Fact]
        public void QuotePushUpdatesTheShownRow()
        {
            DelistDataGridViewModel screen = Screen();
            DelistCtrlViewModel rows = new DelistCtrlViewModel();
            rows.StockSourceBefSort = screen.SelectStockCodeList("ALL", "", None, None, "", "");
            rows.CreateSourceData();
            CCERStock row = rows.StockDataSource.First(s => s.ProdCode == "CCER1001");
            // The first wait makes sure the initial snapshot has arrived; otherwise the later wait
            // could pass on a stale value.
            rows.SubScribeStock(row);
            Host.WaitFor(() => row.SellOnePic == 63.60m);

            // Taking 1500 from order 4 uses up the best sell level, so sell-one moves from 63.60
            // to 64.10 and the sell total falls from 3500 to 2000.
            MarketServer.TakeOrder("CCER1001", 4, 1500);

            Host.WaitFor(() => row.SellOnePic == 64.10m);
            Assert.Equal(2000m, row.SellAmount);
        }

        [Fact]
        public void SortThatFailsInItsTaskEndsSorting()
        {
            DelistCtrlViewModel rows = new DelistCtrlViewModel();
            rows.StockSourceBefSort = Screen().SelectStockCodeList("ALL", "", None, None, "", "");
            rows.CreateSourceData();

            // A test run has no WPF, so the sort fails inside its task as a failing quote service would.
            rows.SetDataGridSort("last_px", 0, 4, 0);

            // WaitFor fails the test unless isSortingNow is cleared within five seconds of the
            // task failing.
            Host.WaitFor(() => !rows.isSortingNow);
        }

        [Fact]
        public void ExportTableHoldsTheDelistColumnsAndRowValues()
        {
            // One product exported under the given title; the cells hold strings, with the row
            // number starting at "1".
            DataTable table = Screen().GetSaveFileStocks("摘牌", new List<Stock> { Host.Stock("CCER1001") });

            Assert.Equal(17, table.Columns.Count);
            Assert.Equal("1", table.Rows[0]["序号"]);
            Assert.Equal("云南省", table.Rows[0]["地区"]);
            Assert.Equal("造林碳汇", table.Rows[0]["项目类型"]);
        }

        [Fact]
        public void WatchlistWindowOkAppliesTheNewRenamedAndDeletedPlates()
        {
            ObservableCollection<CCERStock> watched = new ObservableCollection<CCERStock> { Host.Stock("CCER2001") };
            Database.OptionStockList["关注减排"] = watched;
            AddStockViewModel viewModel = new AddStockViewModel();

            // Plate edits stay in the window until Apply, so a plate made and deleted before it
            // never reaches Database.
            viewModel.NewPlate("临时");
            viewModel.DeletePlate();
            // Renaming keeps the same collection object, so the watched products go with the new
            // name.
            viewModel.SelectedPlate = "关注减排";
            viewModel.RenamePlate("减排");
            viewModel.NewPlate("新板块");
            // With no plate selected, Apply adds no product anywhere, which the empty new plate
            // confirms.
            viewModel.SelectedPlate = null;
            viewModel.Apply();

            // Key order shows that a renamed plate keeps its place and a new plate is appended.
            Assert.Equal(new[] { Host.Watchlist, "减排", "新板块" }, Database.OptionStockList.Keys.ToArray());
            Assert.Same(watched, Database.OptionStockList["减排"]);
            Assert.Empty(Database.OptionStockList["新板块"]);
        }

        [Fact]
        public void WatchlistWindowOkPutsTheCurrentProductIntoTheChosenPlateOnce()
        {
            Database.QuoteStock = Host.Stock("CCER1003");
            AddStockViewModel viewModel = new AddStockViewModel { SelectedPlate = Host.Watchlist };
            // A second window applying the same product to the same plate must not add it twice.
            viewModel.Apply();
            new AddStockViewModel { SelectedPlate = Host.Watchlist }.Apply();

            Assert.Equal(new[] { "CCER1001", "CCER1003", "CEA2401" }, Codes(Database.OptionStockList[Host.Watchlist]));
        }

        [Fact]
        public void WatchlistWindowCancelLeavesTheWatchlistsUnchanged()
        {
            // Cancel is modelled by never calling Apply: after the edits, the dictionary reference
            // and its keys must be untouched.
            Dictionary<string, ObservableCollection<CCERStock>> before = Database.OptionStockList;
            AddStockViewModel viewModel = new AddStockViewModel { SelectedPlate = Host.Watchlist };

            viewModel.RenamePlate("改名");
            viewModel.NewPlate("新板块");

            Assert.Same(before, Database.OptionStockList);
            Assert.Equal(new[] { Host.Watchlist, "关注减排" }, Database.OptionStockList.Keys.ToArray());
        }
    }
}
