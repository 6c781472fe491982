// Stand-in for the client's CBGEX.Controls dialogs: plain windows built in code that show what
// they were given and do their work on the client's store or the trading-server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using COM.Model;
using COM.XmlOperate;
using DB.Database;
using HSUCF.WPF.Core;
using TradingClient;

namespace CBGEX.Controls
{
    /// <summary>A plain dialog: rows of content above OK and Cancel.</summary>
    public class PlainDialog : Window
    {
        private readonly StackPanel rows = new StackPanel { Margin = new Thickness(10) };

        public PlainDialog(string title)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Button ok = new Button { Content = "确定", Width = 70, Margin = new Thickness(4), IsDefault = true };
            Button cancel = new Button { Content = "取消", Width = 70, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (s, e) =>
            {
                if (Accept())
                {
                    DialogResult = true;
                }
            };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(new ScrollViewer { Content = rows, MaxHeight = 500, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = root;
        }

        protected T AddRow<T>(string label, T element) where T : UIElement
        {
            DockPanel row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            if (label != null)
            {
                row.Children.Add(new TextBlock { Text = label, Width = 90, VerticalAlignment = VerticalAlignment.Center });
            }
            row.Children.Add(element);
            rows.Children.Add(row);
            return element;
        }

        /// <summary>Checks and applies the input; false keeps the dialog open.</summary>
        protected virtual bool Accept()
        {
            return true;
        }

        protected static bool TryAmount(TextBox box, out decimal value)
        {
            if (decimal.TryParse(box.Text, out value) && value > 0)
            {
                return true;
            }
            MessageBox.Show("请输入大于0的数值", "提示");
            return false;
        }
    }

    /// <summary>Column settings: which columns show, in the order listed.</summary>
    public class WindowSample : PlainDialog
    {
        private readonly List<Tuple<ConfigCol, CheckBox>> boxes = new List<Tuple<ConfigCol, CheckBox>>();

        public WindowSample(ConfigDatagrid cfg) : base("设置表头")
        {
            foreach (ConfigCol col in cfg.LstCols)
            {
                boxes.Add(Tuple.Create(col, AddRow(null, new CheckBox { Content = col.Header, IsChecked = col.Vis })));
            }
        }

        protected override bool Accept()
        {
            int order = 0;
            foreach (var box in boxes)
            {
                box.Item1.Vis = box.Item2.IsChecked == true;
                box.Item1.Order = box.Item1.Vis ? order++ : -1;
            }
            return true;
        }
    }

    /// <summary>Quote settings: the position of each column, a whole number written into its Order.</summary>
    public class QuotaSetting : PlainDialog
    {
        private readonly List<Tuple<ConfigCol, TextBox>> boxes = new List<Tuple<ConfigCol, TextBox>>();

        public QuotaSetting(ConfigDatagrid cfg) : base("行情设置")
        {
            foreach (ConfigCol col in cfg.LstCols)
            {
                boxes.Add(Tuple.Create(col, AddRow(col.Header, new TextBox { Text = col.Order.ToString(), Width = 60 })));
            }
        }

        protected override bool Accept()
        {
            int[] orders = new int[boxes.Count];
            for (int i = 0; i < boxes.Count; i++)
            {
                if (!int.TryParse(boxes[i].Item2.Text.Trim(), out orders[i]))
                {
                    MessageBox.Show("列位置须为整数：" + boxes[i].Item1.Header, "提示");
                    return false;
                }
            }
            for (int i = 0; i < boxes.Count; i++)
            {
                boxes[i].Item1.Order = orders[i];
            }
            return true;
        }
    }

    /// <summary>Watchlist plates management: add, rename or delete a plate.</summary>
    public class CustomSel : PlainDialog
    {
        private readonly ListBox plates = new ListBox { Height = 150, Width = 220 };
        private readonly TextBox name = new TextBox { Width = 220 };

        public CustomSel() : base("自选板块管理")
        {
            AddRow(null, plates);
            AddRow("名称", name);
            StackPanel actions = AddRow(null, new StackPanel { Orientation = Orientation.Horizontal });
            actions.Children.Add(Action("新建", () => Database.OptionStockList.Add(name.Text, new System.Collections.ObjectModel.ObservableCollection<CCERStock>()), false, true));
            actions.Children.Add(Action("重命名", () =>
            {
                var stocks = Database.OptionStockList[(string)plates.SelectedItem];
                Database.OptionStockList.Remove((string)plates.SelectedItem);
                Database.OptionStockList.Add(name.Text, stocks);
            }, true, true));
            actions.Children.Add(Action("删除", () => Database.OptionStockList.Remove((string)plates.SelectedItem), true, false));
            plates.SelectionChanged += (s, e) => name.Text = plates.SelectedItem as string;
            Refresh();
        }

        private Button Action(string text, Action action, bool needsSelection, bool needsNewName)
        {
            Button button = new Button { Content = text, Margin = new Thickness(0, 0, 4, 0), Padding = new Thickness(6, 0, 6, 0) };
            button.Click += (s, e) =>
            {
                bool nameOk = !string.IsNullOrWhiteSpace(name.Text) && !Database.OptionStockList.ContainsKey(name.Text);
                if ((needsSelection && plates.SelectedItem == null) || (needsNewName && !nameOk))
                {
                    return;
                }
                action();
                XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                // The screens reset a watchlist tab whose plate is gone.
                UcfContext.EventAggregator.Publish(Database.OptionStockList.Keys.ToList(), false, "OptionStockList");
                Refresh();
            };
            return button;
        }

        private void Refresh()
        {
            plates.ItemsSource = Database.OptionStockList.Keys.ToList();
        }
    }
}

namespace CBGEX.Controls.Dialog.View
{
    /// <summary>Names a custom board; the name must be new.</summary>
    public class SetPlateNameWnd : PlainDialog
    {
        private readonly TextBox name = new TextBox { Width = 200 };

        public SetPlateNameWnd() : base("重命名板块")
        {
            AddRow("板块名称", name);
        }

        public string TemplateName
        {
            get { return name.Text.Trim(); }
            set { name.Text = value; }
        }

        public List<string> ExistsNameList { get; set; } = new List<string>();

        protected override bool Accept()
        {
            return TemplateName.Length > 0 && !ExistsNameList.Contains(TemplateName);
        }
    }

    /// <summary>Names a new custom board; the name must be new.</summary>
    public class CustomTempAdd : PlainDialog
    {
        private readonly TextBox name = new TextBox { Width = 200 };

        public CustomTempAdd() : base("新建板块")
        {
            AddRow("板块名称", name);
        }

        public List<string> ExistsNameList { get; set; } = new List<string>();

        public string NewName
        {
            get { return name.Text.Trim(); }
        }

        protected override bool Accept()
        {
            return NewName.Length > 0 && !ExistsNameList.Contains(NewName);
        }
    }

    /// <summary>
    /// The delist order window: takes the open orders of the product's listed side at the given
    /// price or better. Flag "2" takes buy listings (price from the best bid), other flags sell listings.
    /// </summary>
    public class WinHangTrade : PlainDialog
    {
        private readonly Stock stock;
        private readonly int listedSide;
        private readonly TextBox price;
        private readonly TextBox amount = new TextBox { Width = 120 };

        public WinHangTrade(Stock stock, string buySellFlag) : this(stock, buySellFlag, true, 0, true, 0m, null)
        {
        }

        public WinHangTrade(Stock stock, string buySellFlag, bool isDelist, int amountDefault, bool showPrice, decimal priceDefault, object owner) : base("摘牌")
        {
            this.stock = stock;
            listedSide = buySellFlag == "2" ? 1 : 2;
            decimal best = listedSide == 1 ? stock.BuyOnePic : stock.SellOnePic;
            AddRow("商品", new TextBlock { Text = stock.ProdCode + " " + stock.ProdName });
            AddRow("方向", new TextBlock { Text = listedSide == 1 ? "摘买牌(卖出)" : "摘卖牌(买入)" });
            price = AddRow("价格", new TextBox { Width = 120, Text = (priceDefault > 0 ? priceDefault : best).ToString("0.00") });
            AddRow("数量", amount);
            if (amountDefault > 0)
            {
                amount.Text = amountDefault.ToString();
            }
        }

        protected override bool Accept()
        {
            if (!TryAmount(price, out decimal limit) || !TryAmount(amount, out decimal left))
            {
                return false;
            }
            ProductDef product = MarketServer.Product(stock.ProdCode);
            foreach (OrderDef order in MarketServer.OpenOrders(product, listedSide))
            {
                bool priceOk = listedSide == 1 ? order.Price >= limit : order.Price <= limit;
                if (!priceOk || left <= 0)
                {
                    break;
                }
                decimal take = Math.Min(order.Remain, left);
                MarketServer.TakeOrder(product.Code, order.No, take);
                left -= take;
            }
            return true;
        }
    }

    /// <summary>The delist window for one listed order: takes the given quantity of it; Tag "10" once submitted.</summary>
    public class WinEntrustDetail : PlainDialog
    {
        private readonly EntrustInfoModel entrust;
        private readonly TextBox amount;

        public WinEntrustDetail(EntrustInfoModel entrust, string direction, bool isBrowse, int mode) : base("摘单")
        {
            this.entrust = entrust;
            AddRow("商品", new TextBlock { Text = entrust.ProdCode + " " + entrust.ProdName });
            AddRow("挂单号", new TextBlock { Text = entrust.EntrustNo.ToString() });
            AddRow("方向", new TextBlock { Text = direction == "1" ? "买入" : "卖出" });
            AddRow("价格", new TextBlock { Text = entrust.EntrustPrice.ToString("0.00") });
            amount = AddRow("数量", new TextBox { Width = 120, Text = entrust.RemainQuantity.ToString("0.##") });
        }

        protected override bool Accept()
        {
            if (!TryAmount(amount, out decimal take) || !MarketServer.TakeOrder(entrust.ProdCode, (long)entrust.EntrustNo, take))
            {
                return false;
            }
            Tag = "10";
            return true;
        }
    }
}
