using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using COM.Layout;
using COM.Model;
using DB.Database;
using H5SDK.QuotaModule.Base;
using HSUCF.WPF.Core;
using H5SDK.QuotaModule.View;

namespace H5SDK.QuotaModule.Example
{
    /// <summary>One window showing the module's screens one at a time, as the client does.</summary>
    public class MainWindow : Window
    {
        private readonly List<Screen> screens = new List<Screen>();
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

            StackPanel menu = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Screen screen in screens)
            {
                Button button = new Button { Content = screen.Title, Margin = new Thickness(2), Padding = new Thickness(8, 2, 8, 2) };
                button.Click += (s, e) => Show(screen);
                menu.Children.Add(button);
            }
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
            Database.CurMainMenuID = screen.MenuId;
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
