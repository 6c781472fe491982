/*
 * Tests two private steps of the product card grid, reached by reflection on an instance built
 * without its constructor. DealDt turns the quota reply into one buy and sell summary per product.
 * CheckCardOptionalStatus marks a card as watched and sets its display name, depending on
 * Database.CurMainMenuID and BrowserMarketID, which the tests set first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using COM.T2;
using DB.Database;
using Eirt.Continuous.T2;
using H5SDK.QuotaModule.Model;
using H5SDK.QuotaModule.ViewModel;
using Xunit;

namespace H5SDK.QuotaModule.Tests
{
    public class ProductCardTests
    {
        public ProductCardTests()
        {
            Host.Start();
        }

        [Fact]
        public void QuotaRowsGiveEachProductItsBuyAndSellLevels()
        {
            ProductCardGridViewModel viewModel = Host.Bare<ProductCardGridViewModel>();
            DataTable reply = null;
            Assert.True(T2Service.QueryQuotaInfo((msg, table) => { T2Helper.ChangeCMDDateTable(313742, table); reply = table; }));
            Host.WaitFor(() => reply != null);

            // DealDt is private, so it is reached through Host.Call with the converted reply.
            List<QuotoInfoModel> rows = (List<QuotoInfoModel>)Host.Call(viewModel, "DealDt", reply);

            QuotoInfoModel info = rows.Single(r => r.ProductCode == "CCER1001");
            // Prices stay in the reply's integer form: the best bid shown as 63.20 in the grids is
            // 6320 here.
            Assert.Equal(6300m, info.BuyMinPrice);
            Assert.Equal(1500m, info.BuyMinQuantity);
            Assert.Equal(6320m, info.BuyMaxPrice);
            Assert.Equal(1800m, info.BuyMaxQuantity);
            // The total sums the levels: 1500 + 1800 = 3300.
            Assert.Equal(3300m, info.BuyTotalQuantity);
            Assert.Equal(6360m, info.SellMinPrice);
            Assert.Equal(6410m, info.SellMaxPrice);
            Assert.Equal(3500m, info.SellTotalQuantity);
            // A product with no sell orders gets a zero total instead of being left out.
            Assert.Equal(0m, rows.Single(r => r.ProductCode == "CEA2501").SellTotalQuantity);
        }

        [Fact]
        public void CardOfAWatchedProductShowsAsWatched()
        {
            ProductCardGridViewModel viewModel = Host.Bare<ProductCardGridViewModel>();
            // The watched check depends on the current menu and the browsed market, so both are
            // set before it runs.
            Database.CurMainMenuID = 11116;
            Database.BrowserMarketID = 11111;
            ProductCardModel watched = new ProductCardModel { Stock = Host.Stock("CCER1001") };
            ProductCardModel other = new ProductCardModel { Stock = Host.Stock("CCER1002") };

            Host.Call(viewModel, "CheckCardOptionalStatus", watched);
            Host.Call(viewModel, "CheckCardOptionalStatus", other);

            Assert.True(watched.IsInOptional);
            Assert.False(other.IsInOptional);
            // The same step builds the display name: the product name, then the code in
            // parentheses.
            Assert.Equal("云南造林碳汇 (CCER1001)", watched.DisplayName);
        }

        [Fact]
        public void CardIsNotWatchedWhenTheMenuHasNoMarket()
        {
            ProductCardGridViewModel viewModel = Host.Bare<ProductCardGridViewModel>();
            // For a menu id with no market, the step clears the flag even though it was true.
            Database.CurMainMenuID = 99999;
            ProductCardModel card = new ProductCardModel { Stock = Host.Stock("CCER1001"), IsInOptional = true };

            Host.Call(viewModel, "CheckCardOptionalStatus", card);

            Assert.False(card.IsInOptional);
        }
    }
}
