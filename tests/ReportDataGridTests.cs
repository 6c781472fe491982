/*
 * Drives the listing report the way ReportDataGrid does, with ReportDataGridViewModel loading menu
 * 11114 once per test. Each query unsubscribes both grids and gives each grid its own list with
 * the same filters: SelectBuyStockCodeList for buy and SelectSellStockCodeList for sell. It then
 * rebuilds both. A product appears in a grid only while it has listings on that side, so taking
 * orders through MarketServer changes which rows come back. Subscriptions are checked in the quote
 * caller's private subscription table, and Dispose unsubscribes both grids after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DB.Database;
using H5SDK.QuotaModule.Control.ViewModel;
using H5SDK.QuotaModule.ViewModel;
using Hundsun.Framework.H5Service;
using TradingClient;
using Xunit;

namespace H5SDK.QuotaModule.Tests
{
    /// <summary>The listing report's view models joined as ReportDataGrid joins them (menu 11114).</summary>
    public class ReportDataGridTests : IDisposable
    {
        /// <summary>
        /// The empty list passed to mean no area or project-type filter.
        /// </summary>
        private static readonly List<string> None = new List<string>();
        /// <summary>
        /// Fresh view models for every test, since xUnit creates a new instance for each one.
        /// </summary>
        private readonly ReportDataGridViewModel report = new ReportDataGridViewModel();
        private readonly BuyDelistCtrlViewModel buy = new BuyDelistCtrlViewModel();
        private readonly SellDelistCtrlViewModel sell = new SellDelistCtrlViewModel();

        public ReportDataGridTests()
        {
            Host.Start();
            // Loads the menu's markets once; every later buy and sell list is drawn from them.
            report.InitialQuotationData(11114);
        }

        /// <summary>A push to a left subscription would run WPF code on the thread pool: always unsubscribe.</summary>
        public void Dispose()
        {
            buy.UnSubScribeDisplayStocks(null);
            sell.UnSubScribeDisplayStocks(null);
        }

        [Fact]
        public void BothGridsFillWithTheListingMarketsProductsThatHaveListings()
        {
            Query(None, None, string.Empty, string.Empty);

            // CCER1003 has no buy listing and CCER2001 no sell listing, so each is missing from
            // one grid.
            Assert.Equal(new[] { "CCER1001", "CCER1002", "CCER2001" }, Codes(buy.StockDataSource));
            Assert.Equal(new[] { "CCER1001", "CCER1002", "CCER1003" }, Codes(sell.StockDataSource));
            var row = buy.StockDataSource.Single(s => s.ProdCode == "CCER1001");
            // Buy-one is the higher bid: 63.20 over 63.00, with 1800 of the 3300 total.
            Assert.Equal(63.20m, row.BuyOnePic);
            Assert.Equal(1800m, row.BuyOneAmount);
            Assert.Equal(3300m, row.BuyAmount);
            Assert.Equal(3500m, sell.StockDataSource.Single(s => s.ProdCode == "CCER1001").SellAmount);
            Assert.Same(Host.Stock(sell.DataGridSelectItem.ProdCode), Database.QuoteStock);
            // Rows built into a grid are subscribed with that grid's own callback.
            Assert.True(Subscribed("CCER2001", buy.SubScribeStockCallBack));
        }

        [Fact]
        public void QueryFiltersBothGridsAndClearQueriesAllAgain()
        {
            // The same areas and types as the delist query test, but the years 2023 to 2024 leave
            // CCER2001 out.
            Query(new List<string> { "440000", "650000" }, new List<string> { "02", "03", "04" }, "2023", "2024");

            Assert.Equal(new[] { "CCER1002" }, Codes(buy.StockDataSource));
            Assert.Equal(new[] { "CCER1002", "CCER1003" }, Codes(sell.StockDataSource));

            // An empty query drops the previous filters instead of keeping them.
            Query(None, None, string.Empty, string.Empty);

            Assert.Equal(new[] { "CCER1001", "CCER1002", "CCER2001" }, Codes(buy.StockDataSource));
        }

        [Fact]
        public void PauseEmptiesAndUnsubscribesResumeReloadsWithoutAProductWhoseListingsWereTaken()
        {
            Query(None, None, string.Empty, string.Empty);

            // PauseTrading: unsubscribe, then empty each grid.
            buy.UnSubScribeDisplayStocks(null);
            buy.StockDataSource.Clear();
            sell.UnSubScribeDisplayStocks(null);
            sell.StockDataSource.Clear();
            Assert.False(Subscribed("CCER2001", buy.SubScribeStockCallBack));
            Assert.False(Subscribed("CCER1003", sell.SubScribeStockCallBack));

            // Taking 1000 and 3000 removes CCER2001's buy listings, so the reload leaves it out of
            // the buy grid while the sell grid keeps its three products.
            Assert.True(MarketServer.TakeOrder("CCER2001", 9, 1000));
            Assert.True(MarketServer.TakeOrder("CCER2001", 10, 3000));
            // ResumeTrading reloads through the same query.
            Query(None, None, string.Empty, string.Empty);

            Assert.Equal(new[] { "CCER1001", "CCER1002" }, Codes(buy.StockDataSource));
            Assert.Equal(3, sell.StockDataSource.Count);
        }

        [Fact]
        public void QueryWithoutTheCurrentProductMakesTheFirstRemainingRowCurrent()
        {
            Query(None, None, string.Empty, string.Empty);
            buy.DataGridSelectItem = buy.StockDataSource.Single(s => s.ProdCode == "CCER2001");

            buy.UnSubScribeDisplayStocks(null);
            // The 650000 query no longer lists the selected CCER2001, so the selection falls back
            // to the first remaining row, CCER1002.
            buy.StockSourceBefSort = report.SelectBuyStockCodeList("ALL", string.Empty, new List<string> { "650000" }, None, string.Empty, string.Empty);
            buy.CreateSourceData();

            Assert.Equal("CCER1002", buy.DataGridSelectItem.ProdCode);
            Assert.Same(Host.Stock("CCER1002"), Database.QuoteStock);
        }

        [Fact]
        public void RebuildAfterAProductsListingsAreTakenKeepsTheSelectedProduct()
        {
            Query(None, None, string.Empty, string.Empty);
            // CCER1001 is row 0, so the product in row 1 moves up to row 0 once CCER1001 drops
            // out.
            Assert.Equal("CCER1001", sell.StockDataSource[0].ProdCode);
            string selected = sell.StockDataSource[1].ProdCode;
            sell.DataGridSelectItem = sell.StockDataSource[1];
            buy.UnSubScribeDisplayStocks(null);
            sell.UnSubScribeDisplayStocks(null);

            // CCER1001 has nothing left to sell, so the rows after it move up one row.
            Assert.True(MarketServer.TakeOrder("CCER1001", 4, 1500));
            Assert.True(MarketServer.TakeOrder("CCER1001", 5, 2000));
            Query(None, None, string.Empty, string.Empty);

            // The selection follows the product code, not the row index.
            Assert.Equal(selected, sell.DataGridSelectItem.ProdCode);
            Assert.Same(Host.Stock(selected), Database.QuoteStock);
        }

        /// <summary>What ReportDataGrid.MarketMenu_SelectionChanged does with the query's filters.</summary>
        private void Query(List<string> areas, List<string> projects, string startYear, string endYear)
        {
            // Both grids are unsubscribed before new sources are set, because their old rows are
            // about to be replaced.
            buy.UnSubScribeDisplayStocks(null);
            sell.UnSubScribeDisplayStocks(null);
            buy.StockSourceBefSort = report.SelectBuyStockCodeList("ALL", string.Empty, areas, projects, startYear, endYear);
            sell.StockSourceBefSort = report.SelectSellStockCodeList("ALL", string.Empty, areas, projects, startYear, endYear);
            // Sell is rebuilt last, so its selection decides Database.QuoteStock.
            buy.CreateSourceData();
            sell.CreateSourceData();
        }

        private static IEnumerable<string> Codes(IEnumerable<COM.Model.CCERStock> rows)
        {
            // Ordinal ordering keeps the expected arrays independent of culture.
            return rows.Select(s => s.ProdCode).OrderBy(c => c, StringComparer.Ordinal);
        }

        /// <summary>Whether the quote server pushes the product to the callback.</summary>
        private static bool Subscribed(string code, Action<SpotData> callback)
        {
            // Reads the private static subscriptions field by reflection: each product code maps
            // to the callbacks its pushes go to.
            var subscriptions = (Dictionary<string, List<Action<SpotData>>>)typeof(H5ServiceCaller)
                .GetField("subscriptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (subscriptions)
            {
                return subscriptions.TryGetValue(code, out List<Action<SpotData>> callbacks) && callbacks.Contains(callback);
            }
        }
    }
}
