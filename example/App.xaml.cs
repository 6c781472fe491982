using System.Windows;
using COM.Model;
using TradingClient;

namespace H5SDK.QuotaModule.Example
{
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // What the client does after it connects: the market, and the user's custom boards as
            // the watchlists (the default one, 我的自选, among them).
            MarketServer.Load(MarketServer.DefaultPath);
            // The user may trade listings: the grids' quick buy / sell entries show.
            GlobalData.IsListingTrade = true;
            new MainWindow().Show();
        }
    }
}
