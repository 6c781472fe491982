using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using COM.Layout;
using COM.Model;
using DB.Database;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.View;
using HSUCF.WPF.Core;

namespace H5SDK.QuotaModule.Example
{
    /// <summary>One window showing the module's screens one at a time, as the client does.</summary>
    public class MainWindow : Window
    {
        private readonly List<Screen> screens = new List<Screen>();
        // Screens stay in the window once made and are hidden when left, as the client keeps its
        // plugins: a screen's Loaded builds it, once.
        private readonly Grid content = new Grid();
        private readonly TextBlock status = new TextBlock { Margin = new Thickness(4) };
        private Screen current;
        private ReportMainCtrl report;

        public MainWindow()
        {
            Title = "H5SDK.QuotaModule example host";
            Width = 1280;
            Height = 760;

            // The product cards browse the markets of menu 11111.
            screens.Add(new Screen("商品卡片", 0, 11116,
                () => new ProductCardGridCtrl(),
                ctrl => ((ProductCardGridCtrl)ctrl).ShowGridEvent(),
                ctrl => ((ProductCardGridCtrl)ctrl).HideGridEvent()));
            // The quotation screens: the client creates QuotationGrid(column group, menu id); its Loaded
            // loads the menu's markets and builds the market menu, so the host only shows and hides it.
            AddQuotation("买卖价格", 11111, "SaleDatagrid");
            AddQuotation("连续竞价", 11112, "ContinuDatagrid");
            AddQuotation("间断交易", 11113, "DisContinuDatagrid");
            AddQuotation("全部市场", 11116, "AllDatagrid");
            // The listing/delisting view (menu 11114): the delist screen, and below it the listing
            // report, which has no show call and lives beside a screen of its menu: the delist
            // screen's show publishes the 11114 plates whose pushes the report's grids take.
            screens.Add(new Screen("摘牌 / 挂牌报价", 0, 11114,
                CreateDelistView,
                ctrl => ((DelistDataGrid)((Grid)ctrl).Children[0]).ShowGridEvent(),
                ctrl => ((DelistDataGrid)((Grid)ctrl).Children[0]).HideGridEvent()));
            // The quote panel (plugin 1006) is made with the window, as the client's layout holds it, so it
            // hears the first plugin change; shown from the menu it becomes the current plugin.
            EntrustMatchDataGrid entrustMatch = new EntrustMatchDataGrid();
            screens.Add(new Screen("报价面板", 1006, 0,
                () => entrustMatch,
                ctrl => ((EntrustMatchDataGrid)ctrl).ShowGridEvent(),
                ctrl => ((EntrustMatchDataGrid)ctrl).HideGridEvent()));


            StackPanel menu = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Screen screen in screens)
            {
                Button button = new Button { Content = screen.Title, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (s, e) => Show(screen);
                menu.Children.Add(button);
            }
            // The market status as the client receives it; the listing report pauses outside trading.
            CheckBox trading = new CheckBox { Content = "交易中", IsChecked = GlobalData.marketStatus == 1, Margin = new Thickness(8, 4, 2, 2) };
            trading.Click += (s, e) =>
            {
                GlobalData.marketStatus = trading.IsChecked == true ? 1 : 0;
                report?.OnMarketStatusChanged(GlobalData.marketStatus);
            };
            menu.Children.Add(trading);
            // The listing report subscribes when created and unsubscribes when the window closes.
            Closed += (s, e) => report?.MainCloseEvent();
            DockPanel root = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            DockPanel.SetDock(status, Dock.Bottom);
            root.Children.Add(menu);
            root.Children.Add(status);
            root.Children.Add(content);
            Content = root;

            LayoutOperation.CurLayout.curPluginIdChanged += CurPluginIdChanged;
            PreviewKeyDown += HotKey;
            Database.OnQuoteStockChangeEvent += (stock, args) => Dispatcher.BeginInvoke(new Action(ShowStatus));
            Show(screens[0]);
        }

        private void Show(Screen screen)
        {
            if (current == screen)
            {
                return;
            }
            if (current != null)
            {
                current.Hide(current.Control);
                current.Control.Visibility = Visibility.Collapsed;
            }
            // A plugin panel (menu id 0) leaves the client's main menu as it is.
            if (screen.MenuId != 0)
            {
                Database.CurMainMenuID = screen.MenuId;
            }
            Database.BrowserMarketID = 11111;
            // Each screen is created once and stays loaded; switching only hides and shows it.
            if (screen.Control == null)
            {
                screen.Control = screen.Create();
                content.Children.Add(screen.Control);
            }
            screen.Control.Visibility = Visibility.Visible;
            current = screen;
            // The shown screen is the current plugin (0 for a menu screen), so a later request for
            // a plugin is a change the host hears.
            LayoutOperation.CurLayout.CurPluginId = screen.PluginId;
            screen.Show(screen.Control);
            ShowStatus();
        }

        private void AddQuotation(string title, int menuId, string columnGroup)
        {
            screens.Add(new Screen(title, 0, menuId,
                () =>
                {
                    QuotationGrid grid = new QuotationGrid(columnGroup, menuId);
                    grid.RegeditQuickBuySell(price => QuickEntrust("快速买入", price), price => QuickEntrust("快速卖出", price));
                    return grid;
                },
                ctrl => ((QuotationBase)ctrl).ShowGridEvent(),
                ctrl => ((QuotationBase)ctrl).HideGridEvent()));
        }

        /// <summary>The client's order entry, opened with the price the screen hands on.</summary>
        private void QuickEntrust(string direction, decimal price)
        {
            string product = Database.QuoteStock == null ? "" : Database.QuoteStock.ProdCode + " " + Database.QuoteStock.ProdName + "  ";
            MessageBox.Show(this, product + "价格 " + price, direction);
        }

        /// <summary>The client's hot keys: the navigation keys go to the shown screen as MarketKey messages.</summary>
        private void HotKey(object sender, KeyEventArgs e)
        {
            if (current == null || !(e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown || e.Key == Key.Left || e.Key == Key.Right))
            {
                return;
            }
            // The client names its quotation plugin so for every quotation screen; only the shown
            // screen is subscribed.
            UcfContext.EventAggregator.Publish(new MarketKey { pluginName = "QuotationPlugin", keyEvent = e, curKey = e.Key }, false, "HotKey");
        }

        /// <summary>The module asks for a plugin: show its screen, or name a plugin of the client's own.</summary>
        private void CurPluginIdChanged()
        {
            int pluginId = LayoutOperation.CurLayout.CurPluginId;
            Screen screen = screens.Find(s => s.PluginId == pluginId && pluginId != 0);
            if (screen != null)
            {
                Show(screen);
            }
            else if (current != null && pluginId != current.PluginId)
            {
                // A plugin of the client's own (1003: chart, basic data): the shown screen is made
                // current again (that change shows the status), so the next request is heard too;
                // the request is named before the status.
                LayoutOperation.CurLayout.CurPluginId = current.PluginId;
                status.Text = string.Format("请求插件 {0}（客户端的插件）    ", pluginId) + status.Text;
                return;
            }
            ShowStatus();
        }

        private FrameworkElement CreateDelistView()
        {
            DelistDataGrid grid = new DelistDataGrid("HangDelistDatagrid", 11114);
            grid.RegeditQuickBuySell(price => QuickEntrust("快速买入", price), price => QuickEntrust("快速卖出", price));
            // Refresh asks the client to reload: the screen's lists are read again from the caches
            // and the data-ready message makes it reload its current tab.
            grid.RequestParentMethod += () =>
            {
                grid.InitialQuotationData(11114);
                UcfContext.EventAggregator.Publish(true, false, "H5InitSuccess");
            };
            report = new ReportMainCtrl();
            Grid view = new Grid();
            view.RowDefinitions.Add(new RowDefinition());
            view.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(report, 1);
            view.Children.Add(grid);
            view.Children.Add(report);
            return view;
        }

        private void ShowStatus()
        {
            status.Text = string.Format("菜单 {0}    插件 {1}    当前商品 {2}", Database.CurMainMenuID, LayoutOperation.CurLayout.CurPluginId,
                Database.QuoteStock == null ? "-" : Database.QuoteStock.ProdCode + " " + Database.QuoteStock.ProdName);
        }

        private class Screen
        {
            public Screen(string title, int pluginId, int menuId, Func<FrameworkElement> create, Action<FrameworkElement> show, Action<FrameworkElement> hide)
            {
                Title = title;
                PluginId = pluginId;
                MenuId = menuId;
                Create = create;
                Show = show;
                Hide = hide;
            }

            public string Title { get; }
            public int PluginId { get; }
            public int MenuId { get; }
            public Func<FrameworkElement> Create { get; }
            public Action<FrameworkElement> Show { get; }
            public Action<FrameworkElement> Hide { get; }
            public FrameworkElement Control { get; set; }
        }
    }
}
