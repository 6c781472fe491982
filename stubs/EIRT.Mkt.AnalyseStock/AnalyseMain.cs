// Stand-in for the chart control EIRT.Mkt.AnalyseStock.AnalyseMain: no chart is drawn; it shows
// which product and which chart (trend or K-line) the real control would draw.
using System.Windows;
using System.Windows.Controls;
using COM.Layout;
using COM.Model;
using DB.Database;

namespace EIRT.Mkt.AnalyseStock
{
    public class AnalyseMain : UserControl
    {
        private readonly TextBlock text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public AnalyseMain()
        {
            Content = text;
            ViewModel = this;
            Loaded += (s, e) => Database.OnQuoteStockChangeEvent += StockChanged;
            Unloaded += (s, e) => Database.OnQuoteStockChangeEvent -= StockChanged;
        }

        /// <summary>The chart's state; set once the control exists.</summary>
        public object ViewModel { get; private set; }

        /// <summary>Brings the chart of the current product to the front.</summary>
        public void SetAnalyseZIndexFormer()
        {
            Stock stock = Database.QuoteStock;
            string kind = LayoutOperation.CurLayout.CurPanelId == (int)LayoutOperation.PANELTYPE.KLINE ? "K线图" : "分时走势图";
            text.Text = stock == null ? kind : string.Format("{0}  {1} {2}  最新价 {3:0.00}", kind, stock.ProdCode, stock.ProdName, stock.LastPx);
        }

        private void StockChanged(Stock stock, System.EventArgs args)
        {
            Dispatcher.BeginInvoke(new System.Action(SetAnalyseZIndexFormer));
        }
    }
}
