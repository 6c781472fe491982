using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using COM.Model;
using DB.Database;
using H5SDK.Connection;
using TradingClient;

namespace H5SDK.QuotaModule.Example
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // What the client does after it connects: the market and the user's watchlist.
            MarketServer.Load(MarketServer.DefaultPath);
            Database.OptionStockList["我的自选"] = new ObservableCollection<CCERStock>(
                SnapShotCaches.Instance.AllstockInfoList.OfType<CCERStock>().Where(s => s.ProdCode == "CCER1001" || s.ProdCode == "CEA2401"));
            // The user may trade listings: the grids' quick buy / sell entries show.
            GlobalData.IsListingTrade = true;
            new MainWindow().Show();
        }
    }
}
