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
            AddQuotation("全部市场", 11116, "SaleDatagrid");
            // The delist screen shows the listing/delisting menu's markets with its column group.
            screens.Add(new Screen("摘牌", 0, 11114,
                CreateDelist,
                ctrl => ((DelistDataGrid)ctrl).ShowGridEvent(),
                ctrl => ((DelistDataGrid)ctrl).HideGridEvent()));
            // The listing report subscribes when created and unsubscribes when the window closes.
            screens.Add(new Screen("挂牌报价", 0, 11114, () => new ReportMainCtrl(), ctrl => { }, ctrl => { }));
            // The quote panel (plugin 1006) is made with the window, as the client's layout holds it, so it
            // hears the first plugin change; shown from the menu it becomes the current plugin.
            EntrustMatchDataGrid entrustMatch = new EntrustMatchDataGrid();
            screens.Add(new Screen("报价面板", 1006, 0,
                () => entrustMatch,
                ctrl => { LayoutOperation.CurLayout.CurPluginId = 1006; ((EntrustMatchDataGrid)ctrl).ShowGridEvent(); },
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
                (screens.Find(x => x.Control is ReportMainCtrl)?.Control as ReportMainCtrl)?.OnMarketStatusChanged(GlobalData.marketStatus);
            };
            menu.Children.Add(trading);
            Closed += (s, e) => (screens.Find(x => x.Control is ReportMainCtrl)?.Control as ReportMainCtrl)?.MainCloseEvent();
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
            UcfContext.EventAggregator.Publish(new MarketKey { pluginName = current.Control.Name, keyEvent = e, curKey = e.Key }, false, "HotKey");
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
            ShowStatus();
        }

        private FrameworkElement CreateDelist()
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
            return grid;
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
