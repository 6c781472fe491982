/*
 * Hosts the product card list and forwards refresh requests to its ProductCardGridViewModel.
 * ShowGridEvent and HideGridEvent work as a pair. Showing re-checks optional status, restarts the
 * auto-refresh timer, re-highlights the selected card and subscribes to quote stock changes.
 * Hiding stops the timer and unsubscribes.
 */
using H5SDK.QuotaModule.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace H5SDK.QuotaModule.View
{
    /// <summary>
    /// 商品卡片列表控件
    /// </summary>
    public partial class ProductCardGridCtrl : UserControl
    {
        public ProductCardGridViewModel ViewModel
        {
            get { return this.DataContext as ProductCardGridViewModel; }
            set { this.DataContext = value; }
        }

        public ProductCardGridCtrl()
        {
            InitializeComponent();
            this.ViewModel = new ProductCardGridViewModel();
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        public void RefreshData()
        {
            if (ViewModel != null)
            {
                ViewModel.RefreshAllCards();
            }
        }
        /// <summary>
        /// 显示时注册事件
        /// </summary>
        public void ShowGridEvent()
        {
            if (ViewModel != null)
            {
                ViewModel.RefreshOptionalStatus();
                ViewModel.StartAutoRefresh();
                ViewModel.RefreshSelectStatus();
                // The subscription is added without a prior removal, so each ShowGridEvent call
                // needs a matching HideGridEvent.
                DB.Database.Database.OnQuoteStockChangeEvent += StockChangeEvent;
            }
        }

        /// <summary>
        /// 隐藏时取消注册事件
        /// </summary>
        public void HideGridEvent()
        {
            if (ViewModel != null)
            {
                ViewModel.StopAutoRefresh();
                DB.Database.Database.OnQuoteStockChangeEvent -= StockChangeEvent;
            }
        }

        protected void StockChangeEvent(COM.Model.Stock value, System.EventArgs args)
        {
            // Only the selection highlight follows a stock change; card quote data waits for the
            // timer.
            this.ViewModel.RefreshSelectStatus();
        }
    }
}
