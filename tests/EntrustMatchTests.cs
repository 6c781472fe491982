/*
 * Checks the entrust match screen's order lists. Today's orders for a product are fetched through
 * T2Service as the list's callback receives them, then turned into rows by the private DealDt. The
 * tests then page those rows, refresh them in place or flag them for cross delisting. Each list
 * view model is built without its constructor, so the tests set Title, PageSize and
 * CurrentPageIndex themselves.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using COM.Model;
using COM.T2;
using DB.Database;
using Eirt.Continuous.T2;
using H5SDK.QuotaModule.Control.ViewModel;
using H5SDK.QuotaModule.ViewModel;
using HSUCF.WPF.Core;
using TradingClient;
using Xunit;

namespace H5SDK.QuotaModule.Tests
{
    public class EntrustMatchTests
    {
        public EntrustMatchTests()
        {
            Host.Start();
        }

        /// <summary>A list's view model without its constructor (which starts a WPF timer), its property store made.</summary>
        private static EntrustMatchCtrlViewModel List(string title, int pageSize)
        {
            // GetUninitializedObject runs no constructor at all, so the ViewModelBase constructor
            // is invoked by reflection to create the property store that the setters below need.
            EntrustMatchCtrlViewModel viewModel = Host.Bare<EntrustMatchCtrlViewModel>();
            typeof(ViewModelBase).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes).Invoke(viewModel, null);
            viewModel.Title = title;
            viewModel.PageSize = pageSize;
            // Page numbering starts at 1.
            viewModel.CurrentPageIndex = 1;
            return viewModel;
        }

        /// <summary>Today's orders of a product and direction as the list's callback receives them, turned into rows.</summary>
        private static ObservableCollection<EntrustInfoModel> Rows(EntrustMatchCtrlViewModel viewModel, int direction, string code)
        {
            DataTable reply = null;
            // The reply arrives asynchronously through the callback, converted as the list's own
            // callback converts it, so the test waits for it before passing it to DealDt.
            Assert.True(T2Service.QueryTodayOrder((msg, table) => { T2Helper.ChangeCMDDateTable(305633, table); reply = table; }, 1, direction, code));
            Host.WaitFor(() => reply != null);
            return (ObservableCollection<EntrustInfoModel>)Host.Call(viewModel, "DealDt", reply);
        }

        [Fact]
        public void TodaysBuyOrdersBecomePagedRows()
        {
            EntrustMatchCtrlViewModel viewModel = List(EntrustMatchCtrlViewModel.BUYHEADER, 2);

            viewModel.EntrustDataSource = Rows(viewModel, 1, "CCER1001").ToList();
            // Three orders at two per page leave one row on page 2, while TotalCount still counts
            // all three.
            viewModel.CurrentPageIndex = 2;

            Assert.Equal(3, viewModel.TotalCount);
            EntrustInfoModel row = Assert.Single(viewModel.PagedEntrustDataSource);
            Assert.Equal(1m, row.EntrustNo);
            Assert.Equal(63.0m, row.EntrustPrice);
            Assert.Equal(1500m, row.RemainQuantity);
            Assert.Equal("09:31:05", row.EntrustTime);
            Assert.Equal("买入", row.EntrustDirection);
            Assert.False(row.IsCanCrossDelist);
        }

        [Fact]
        public void RefreshAfterATakeUpdatesTheShownRowsInPlace()
        {
            EntrustMatchCtrlViewModel viewModel = List(EntrustMatchCtrlViewModel.SELLHEADER, 20);
            viewModel.EntrustDataSource = Rows(viewModel, 2, "CCER1001").ToList();
            EntrustInfoModel shown = viewModel.PagedEntrustDataSource[0];

            // Taking 600 from the 1500 order leaves 900.
            Assert.True(MarketServer.TakeOrder("CCER1001", 4, 600));
            viewModel.EntrustDataSource = Rows(viewModel, 2, "CCER1001").ToList();

            // The refresh writes into the existing row object instead of replacing it, so the same
            // object shows the new quantity.
            Assert.Same(shown, viewModel.PagedEntrustDataSource[0]);
            Assert.Equal(900m, shown.RemainQuantity);
        }

        [Fact]
        public void GoodsInfoCrossDelistFlagMakesEveryRowTakeable()
        {
            EntrustMatchDataGridViewModel panel = new EntrustMatchDataGridViewModel();
            EntrustMatchCtrlViewModel viewModel = List(EntrustMatchCtrlViewModel.BUYHEADER, 20);

            // CCER2001's goods info does not allow crossing, CEA2401's does.
            panel.GetGoodInfo(Host.Stock("CCER2001"));
            Assert.False(panel.CanCrossDelist);
            panel.GetGoodInfo(Host.Stock("CEA2401"));
            // The list reads CanCrossDelist when it builds rows, so it is copied over before Rows
            // is called.
            viewModel.CanCrossDelist = panel.CanCrossDelist;

            Assert.True(panel.CanCrossDelist);
            Assert.All(Rows(viewModel, 1, "CEA2401"), row => Assert.True(row.IsCanCrossDelist));
            // A null product resets the flag to false instead of keeping the last product's value.
            panel.GetGoodInfo(null);
            Assert.False(panel.CanCrossDelist);
        }

        [Fact]
        public void QueryNotSentEndsLoading()
        {
            EntrustMatchCtrlViewModel viewModel = List(EntrustMatchCtrlViewModel.BUYHEADER, 20);

            // EntrustTotalQuery must clear IsLoading even when no query goes out: first with no
            // current product, then with a code the server does not know.
            viewModel.IsLoading = true;
            Host.Call(viewModel, "EntrustTotalQuery");
            Assert.False(viewModel.IsLoading);

            Database.QuoteStock = new CCERStock { ProdCode = "NOSUCH" };
            viewModel.IsLoading = true;
            Host.Call(viewModel, "EntrustTotalQuery");
            Assert.False(viewModel.IsLoading);
        }
    }
}
