/*
 * Code-behind for a product quote grid paired with a side list box whose buttons open a trade
 * dialog, with the two kept scrolled together. InitialDatagrid builds the columns from the view
 * model's configured list, then GetDisplayColumns sets their visibility and order, so
 * InitialDatagrid must run before any method that reads DataGridAllColumns. Grid selection, double
 * clicks and quote-stock changes from Database lead to ChangeQuoteStock or SetDatagridSelectItem.
 * Dragging one row onto another exchanges the two products in StockDataSource and copies that
 * order to the pre-sort list and, where named, the saved optional list. The Loaded handler finds
 * the scroll viewers, wires scroll syncing and creates both timers, and SizeChanged sizes rows to
 * fill the grid.
 */
using Hundsun.Framework.H5Common;
using System;
using System.Timers;
using CBGEX.Controls.UIHelp;
using H5SDK.Connection;
using H5SDK.QuotaModule.Base;
using H5SDK.QuotaModule.Control.ViewModel;
using System.Collections.Generic;
using COM.XmlOperate;
using COM.Model;
using System.Linq;
using COM.Util;
using System.Windows.Controls;
using COM.Layout;
using DB.Database;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Configuration;
using CBGEX.Controls.Dialog.View;
using HSUCF.WPF.Controls;

namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// SellDelistCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class SellDelistCtrl : MarketDatagridBase
    {
        /// <summary>
        /// Created afresh in DataGridLoaded and only enabled or disabled by the register and
        /// unregister methods; it is null until the grid has loaded.
        /// </summary>
        private Timer SortTimer;
        public List<TradeSection> TradeSectList;

        /// <summary>
        /// Set on mouse-down over a row; it is null when that row's item is not a CCERStock.
        /// </summary>
        public CCERStock DraggedItem;

        /// <summary>
        /// Backed directly by DataContext, so reading it gives null if DataContext is replaced by
        /// an object of another type.
        /// </summary>
        public SellDelistCtrlViewModel ViewModel
        {
            get { return DataContext as SellDelistCtrlViewModel; }
            set { DataContext = value; }
        }
        /// <summary>
        /// Key into Database.OptionStockList; when the key is present, a drag reorder is also
        /// written to that list and saved.
        /// </summary>
        public string optionalName { get; set; }

        private ScrollViewer listboxScrollView { get; set; }

        /// <summary>
        /// Column objects keyed as returned by InitDisplayColumns; null until InitialDatagrid has
        /// run.
        /// </summary>
        private Dictionary<string, DataGridColumn> DataGridAllColumns { get; set; }

        /// <summary>
        /// Set to "1" just before the trade dialog opens and passed to it unchanged.
        /// </summary>
        public string BuySellFlag { get; set; }

        public SellDelistCtrl()
            : base()
        {
            InitializeComponent();
            // The view model is created here and becomes the DataContext through the ViewModel
            // setter.
            ViewModel = new SellDelistCtrlViewModel();

        }

        /// <summary>
        /// 初始化行情序列
        /// </summary>

        public void InitialDatagrid()
        {
                // Reads ViewModel.AllColumns, so SetAllColumns must come first; the grid's
                // existing columns are replaced, not merged.
                this.DataGridAllColumns = InitDisplayColumns(ViewModel.AllColumns);

                if (ssDataGrid.Columns.Count > 0) ssDataGrid.Columns.Clear();
                foreach (var column in this.DataGridAllColumns.Values)
                {
                    ssDataGrid.Columns.Add(column);
                }
        }

        /// <summary>
        /// 设置所有配置列
        /// </summary>
        /// <param name="allColumns"></param>
        public void SetAllColumns(List<ConfigCol> allColumns)
        {
            // Only stores the list; InitialDatagrid and GetDisplayColumns read it later.
            ViewModel.AllColumns = allColumns;
        }

        /// <summary>
        ///  获取数据列表选中的产品Code
        /// </summary>
        /// <returns></returns>
        public Stock GetDatagridSelectItem()
        {
            // Returns null when nothing is selected or the selected item is not a Stock.
            return ssDataGrid.SelectedItem as Stock;
        }

        /// <summary>
        /// 设置数据列表选中项
        /// </summary>
        /// <param name="stock"></param>
        public void SetDatagridSelectItem(Stock stock)
        {
            // A match needs both ProdCode and HqTypeCode equal, so one code under two quote types
            // is not confused; with no match the current selection stays as it is.
            var findStock = ViewModel.StockDataSource.FirstOrDefault(q => q.ProdCode == stock.ProdCode&&q.HqTypeCode==stock.HqTypeCode);

            if (findStock != null)
            {
                ViewModel.DataGridSelectItem = findStock;
            }
        }

        /// <summary>
        /// 获取行情序列ProdName列
        /// </summary>
        public void GetDisplayColumns(string selectItemFlag)
        {
            // Three passes run in order: visibility from the quotation column set, then hiding by
            // flag, then display order; the second pass can only hide columns the first made
            // visible.
            Dictionary<string, string> quotationCols = ViewModel.GetQuotationCols(ViewModel.AllColumns);
            foreach (var item in DataGridAllColumns)
            {
                if (quotationCols.ContainsKey(item.Key))
                {
                    item.Value.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Value.Visibility = Visibility.Collapsed;
                }
            }
            SetColumnsVisibleBySelectItemFlag(selectItemFlag);

            foreach (var item in ViewModel.AllColumns)
            {
                // Orders outside 0 to Columns.Count-1 are skipped because DisplayIndex rejects
                // out-of-range values; with 8 columns, an Order of 8 or -1 leaves that column
                // where it is.
                if (item.Order >= 0 && item.Order < ssDataGrid.Columns.Count)
                {
                    // Columns are matched by header text, so two config entries sharing a header
                    // both target the same column.
                    var findItem = ssDataGrid.Columns.FirstOrDefault(q => q.Header.ToString() == item.Header);

                    findItem.DisplayIndex = item.Order;
                }
            }

        }

        /// <summary>
        /// 保存DataGrid列宽
        /// </summary>
        public void SaveDataGridColumnWidth()
        {
            foreach (var item in ssDataGrid.Columns)
            {
                // Hidden columns keep whatever width was stored for them before.
                if (item.Visibility == Visibility.Visible)
                {
                    ConfigCol configCol = this.ViewModel.AllColumns.FirstOrDefault(q => q.Header == item.Header.ToString());
                    // Stores only the number of the DataGridLength, dropping its unit type.
                    configCol.Width = item.Width.Value;
                }
            }
        }

        /// <summary>
        /// 根据选中项标识隐藏列
        /// </summary>
        /// <param name="flag"></param>
        public void SetColumnsVisibleBySelectItemFlag(string flag)
        {
            // Any flag other than these two leaves visibility as GetDisplayColumns set it.
            if (flag == "BuyDelist")
            {
                SetCollapsedByList(SdkConnection.Instance.DlistBuyNoVty);
            }
            else if (flag == "SellDelist")
            {
                SetCollapsedByList(SdkConnection.Instance.DlistSellNoVty);
            }
        }

        private void SetCollapsedByList(List<string> columnKeys)
        {
            // Keys with no matching column are skipped, so the lists may name columns this grid
            // lacks.
            foreach (string key in columnKeys)
            {
                if (DataGridAllColumns.ContainsKey(key) && DataGridAllColumns[key].Visibility == Visibility.Visible)
                {
                    DataGridAllColumns[key].Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 行情改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuoteStockChangeEvent(object sender, EventArgs e)
        {
            // Keeps this grid's selection following the product chosen elsewhere through
            // Database.QuoteStock.
            SetDatagridSelectItem(Database.QuoteStock);
        }
        /// <summary>
        /// 添加DataGrid事件
        /// </summary>
        public void RegeditDataGridEvent()
        {
            //  双击开启行情
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            // Removing before adding leaves exactly one subscription per handler, however often
            // registration is repeated.
            ssDataGrid.MouseDoubleClick += ssDataGrid_MouseDoubleClick;

            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;
            ssDataGrid.SelectionChanged += ssDataGrid_SelectionChanged;

            // Before DataGridLoaded has run there is no timer to enable.
            if (this.SortTimer != null)
            {
                this.SortTimer.Enabled = true;
            }

            Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
            Database.OnQuoteStockChangeEvent += QuoteStockChangeEvent;

        }
        /// <summary>
        /// 注销DataGrid事件
        /// </summary>
        public void UnRegeditDatagridEvent()
        {
            // Undoes everything RegeditDataGridEvent attached, so the two can be called in pairs
            // any number of times.
            ssDataGrid.MouseDoubleClick -= ssDataGrid_MouseDoubleClick;
            ssDataGrid.SelectionChanged -= ssDataGrid_SelectionChanged;

            if (this.SortTimer != null)
            {
                this.SortTimer.Enabled = false;
            }

            Database.OnQuoteStockChangeEvent -= QuoteStockChangeEvent;
        }

        /// <summary>
        /// 取消DG上的点击
        /// </summary>
        public void Cancel_Sorting()
        {
            // Does nothing until a sort column has been recorded; otherwise it clears the header's
            // sort arrow and asks the view model to cancel its sort.
            if (sortColumn != null)
            {
                sortColumn.SortDirection = null;
                ViewModel.CancelSort();
            }
        }

        /// <summary>
        /// 设置DataGrid选中项
        /// </summary>
        /// <param name="index"></param>
        public void SetDataGridIndex(int index)
        {
            // An index at or beyond the item count is ignored rather than applied.
            if (ssDataGrid.Items.Count > index)
            {
                ssDataGrid.SelectedIndex = index;
            }
        }

        /// <summary>
        ///在行情页面按F9发生联动
        /// </summary>
        public void ChangeQuoteStock()
        {
            // Passes StockSourceBefSort, the list kept before sorting, along with the grid.
            ChangeQuoteStock(ssDataGrid, ViewModel.StockSourceBefSort);
        }



        /// <summary>
        /// 获取可见行
        /// </summary>
        /// <param name="count"></param>
        /// <param name="firstrow"></param>
        private void GetRowData(ref int count,ref int firstrow)
        {
            // Delegates to the base helper with this grid and its scroll viewer, which
            // DataGridLoaded must already have found.
            GetRowData(ref count, ref firstrow, ssDataGrid, DataGridScrollView);
        }


        /// <summary>
        /// 清空所有码表 UnSubScribeDisplayStocks  
        /// </summary>
        public void ClearDisplayStockAndUnsub()
        {
            ViewModel.UnSubScribeDisplayStocks(null);
        }

        #region 事件

        /// <summary>
        /// 双击事件,打开股票行情页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click on a row changes the quote first; the visual tree walk below then
            // decides the layout state.
            if (ssDataGrid.SelectedIndex >= 0)
            {
                ChangeQuoteStock();
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                // 获取鼠标原始对象
                DependencyObject dep = e.OriginalSource as DependencyObject;
                // 在可视化树中查找有没有找到列头
                while (dep != null && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    // Walks up from the clicked element; reaching DataGridRowsPresenter means the
                    // click landed in the row area, not on a column header.
                    dep = VisualTreeHelper.GetParent(dep);
                    if (dep is System.Windows.Controls.Primitives.DataGridRowsPresenter)//如果到了Row则跳出视觉树查找
                    {
                        // 编辑产品列重新产品与的面板Id与插件Id
                        LayoutOperation.CurLayout.CurPanelId = Convert.ToInt32(LayoutOperation.PANELTYPE.SYSTEMTYPE_INDEX);
                        LayoutOperation.CurLayout.CurPluginId = 1003;
                        return;
                    }
                }

                // 到这里说明点击的是DataGridColumnHeader
            }
        }


        /// <summary>
        ///  DataGrid加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridLoaded(object sender, RoutedEventArgs e)
        {
            // The side button column is 60 pixels wide only when the app setting DelistBtVisible
            // is exactly "1"; a missing setting or any other value collapses it to 0.
            if (ConfigurationManager.AppSettings["DelistBtVisible"] == "1")
            {
                Delist_def.Width = new GridLength(60);
            }
            else
            {
                Delist_def.Width = new GridLength(0);
            }

            // Template parts exist only once the control is loaded, which is why the scroll
            // viewers are looked up here rather than in the constructor.
            DataGridScrollView = ssDataGrid.GetChildObject<ScrollViewer>("DG_ScrollViewer");
            listboxScrollView = lb_dekist.GetChildObjects<ScrollViewer>(typeof(ScrollViewer)).FirstOrDefault();
            if (DataGridScrollView != null)
            {
                // Remove-then-add keeps a single handler when Loaded fires more than once.
                DataGridScrollView.ScrollChanged -= Datagrid_ScrollChanged;
                DataGridScrollView.ScrollChanged += Datagrid_ScrollChanged;
            }
            if (listboxScrollView != null)
            {
                listboxScrollView.ScrollChanged -= listboxScrollView_ScrollChanged;
                listboxScrollView.ScrollChanged += listboxScrollView_ScrollChanged;
            }
            //设置排序间隔
            // Loaded can run again; the timers of an earlier run are disposed so they stop firing.
            if (SortTimer != null)
            {
                SortTimer.Dispose();
            }
            SortTimer = new Timer();
            SortTimer.Enabled = true;
            // CBGEXConfig.SortSpan is in seconds and Interval in milliseconds, so a SortSpan of 3
            // gives 3000.
            SortTimer.Interval = CBGEXConfig.SortSpan * 1000;

            if (loadTimer != null)
            {
                loadTimer.Dispose();
            }
            loadTimer = new System.Timers.Timer();
            // loadTimer starts disabled; only a scroll starts it, so its 2000 ms is a quiet period
            // after the last scroll.
            loadTimer.Enabled = false;
            loadTimer.Interval = 2000;
            loadTimer.Elapsed -= loadTimer_Elapsed;
            loadTimer.Elapsed += loadTimer_Elapsed;
            if (DataGridScrollView != null)
            {
                DataGridScrollView.ScrollChanged -= dataGridScrollViewScrollChanged;
                DataGridScrollView.ScrollChanged += dataGridScrollViewScrollChanged;
            }
        }

        /// <summary>
        /// Created in DataGridLoaded; its Elapsed handler clears ViewModel.isScrollChanged.
        /// </summary>
        private System.Timers.Timer loadTimer;

        /// <summary>
        /// DataGrid滚动处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridScrollViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The flag stays true while scrolling continues, because each event stops and restarts
            // loadTimer; it clears 2 seconds after the last scroll.
            ViewModel.isScrollChanged = true;

            loadTimer.Stop();

            // The vertical offset is taken as the first visible row index; with curRowCount 10 and
            // an offset of 12.6, rows 12 to 21 are walked and numbered 13 to 22.
            int index = Convert.ToInt32(Math.Floor(DataGridScrollView.VerticalOffset));
            //索引大于0重新订阅可视标的
            if (index >= 0)
            {
                List<Stock> allStocksIncludeIndex = new List<Stock>();

                for (int i = index; i < index + curRowCount; i++)
                {
                    // Stops at the end of the data, so near the bottom fewer than curRowCount rows
                    // are walked.
                    if (i >= ViewModel.StockDataSource.Count)
                        break;
                    var stock = this.ViewModel.StockDataSource[i];
                    stock.Order = i + 1;  //这个属性要动态设置，与视图显示的索引保持一致
                    allStocksIncludeIndex.Add(stock);
                }
            }
            loadTimer.Start();

        }


        /// <summary>
        /// 行情序列上下滚动时动态滚动买卖序列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Datagrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (listboxScrollView != null)
            {
                // The two viewers mirror each other's offset; the echoed call sets the offset the
                // grid already has, so the pair settles instead of looping.
                listboxScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        /// <summary>
        /// 买卖序列上下滚动时动态滚动行情序列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listboxScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataGridScrollView != null)
            {
                DataGridScrollView.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void ssDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops it from bubbling further up to ancestor elements.
            e.Handled = true;
            if (ssDataGrid.SelectedIndex >= 0)
            {
                ChangeQuoteStock();
            }

        }

        /// <summary>
        /// Set in DataGridLoaded; stays null if the template has no ScrollViewer named
        /// DG_ScrollViewer, and the scroll code checks for that.
        /// </summary>
        public ScrollViewer DataGridScrollView { get; set; }

        private void loadTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed off the UI thread, so the flag is reset through
            // the application dispatcher.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                ViewModel.isScrollChanged = false;
            }));

            // Stopped here so the timer fires once per quiet period instead of repeating.
            loadTimer.Stop();
        }

        private void listboxitem_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's Stock; a Tag that is not a Stock ends the click
            // with nothing shown.
            var stock = (sender as HsButton).Tag as Stock;
            if (stock != null)
            {
                BuySellFlag = "1";

                // A zero sell-one price means there is no price to list from; while
                // LoadingHelper.IsLock is set, neither the message nor the dialog appears.
                if (stock.SellOnePic == decimal.Zero && !LoadingHelper.IsLock)
                {
                    HsMessageBox.Show(System.Windows.Application.Current.MainWindow, "该商品暂无价格，无法获取挂牌信息!");
                    return;
                }

                if (!LoadingHelper.IsLock)
                {
                    var winHangTrade = new WinHangTrade(stock, BuySellFlag, true, 0, true, 0, null);
                    winHangTrade.Owner = System.Windows.Application.Current.MainWindow;
                    // Shown modally with the main window as owner, so this handler resumes only
                    // after the dialog closes.
                    winHangTrade.ShowDialog();
                }
            }
        }

        #endregion

        #region 拖拽

        private void ssDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No drag starts while a cell is being edited.
            if (IsEditing) return;
            // Hit-tests the row under the pointer; a press outside any row, such as on a header,
            // leaves IsDragging false.
            DataGridRow sourceRow = ((UIElement)sender).TryFindFromPoint<DataGridRow>(e.GetPosition(this.ssDataGrid));
            if (sourceRow == null||sourceRow.IsEditing) return;
            IsDragging = true;           
            DraggedItem = sourceRow.Item as CCERStock;
          
        }

        /// <summary>
        /// 根据索引获取DataGridRow
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private DataGridRow GetDataGridRowItem(int index)
        {
            // 需要DataGridRow的虚拟化属性是false
            if (this.ssDataGrid.ItemContainerGenerator.Status != 
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // ContainerFromIndex also returns null for any index that has no container.
                return null;
            }
            return this.ssDataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }

        //判断编辑状态
        public Boolean IsEditing { get; set; }

        //判断拖动状态
        public Boolean IsDragging { get; set; }

        /// <summary>
        /// 防止开始编辑后，还能拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            IsEditing = true;
            // A drag already under way is abandoned and its popup closed once editing begins.
            if (IsDragging)
            {
                ResetDragDrop();
            }
        }
        /// <summary>
        /// 防止退出编辑后仍能拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ssDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            IsEditing = false;
        }

        private void gd_datagrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores releases that did not end a drag or that happen during editing.
            if (!IsDragging||IsEditing)
                return;
            if (ssDataGrid.Items.Count == 0)
                return;
            //当前鼠标位置的stock
            var targetItem = this.ssDataGrid.SelectedItem as CCERStock;


            // The target is the selected item, which gd_datagrid_MouseMove keeps set to the row
            // under the pointer while dragging.
            if (targetItem != null && this.DraggedItem != targetItem)
            {
                //原来
                var oldindex = ViewModel.StockDataSource.IndexOf(DraggedItem);
                //当前鼠标位置索引
                var curindex = ViewModel.StockDataSource.IndexOf(targetItem);
                //只改变ViewModel.StockDataSource，后续修改属性通过ViewModel.StockDataSource映射的责任链完成
                //移动原来的，先后顺序对结果没影响！
                ViewModel.StockDataSource.Move(oldindex, curindex);
                //刪除鼠标所在，名称有歧义
                ViewModel.StockDataSource.Remove(targetItem);
                //插入鼠标所在    1-4-2-3
                ViewModel.StockDataSource.Insert(oldindex, targetItem);

                // The three steps above exchange the two rows: from [A,B,C,D], dragging A onto C
                // gives Move(0,2) to [B,C,A,D], Remove C to [B,A,D], then Insert(0,C) to
                // [C,B,A,D]. SortDataGridSource is applied afterwards.
                this.ViewModel.SortDataGridSource();

                // Brings StockSourceBefSort in line with the reordered StockDataSource; the same
                // call then updates the saved optional list when optionalName names one, and the
                // whole optional set is written to XML.
                this.ViewModel.ResetStockSourceBefSort(this.ViewModel.StockSourceBefSort, this.ViewModel.StockDataSource);
                //自选处理
                if (Database.OptionStockList.ContainsKey(optionalName))
                {
                    this.ViewModel.ResetStockSourceBefSort(Database.OptionStockList[optionalName], this.ViewModel.StockDataSource);
                    XMLOperate.Instance.SaveOptionalStock(Database.OptionStockList);
                }
            }
            // Leaves the first row selected if the drag ended with nothing selected.
            if (this.ssDataGrid.SelectedIndex < 0)
            {
                ssDataGrid.SelectedIndex = 0;
            }
            //初始化
              ResetDragDrop();

            
        }

        private void gd_datagrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while a drag is active and the left button is still held down.
            if (!IsDragging||e.LeftButton!= MouseButtonState.Pressed)
                return;
            // Opened once per drag, showing the dragged product's name.
            if (!popup1.IsOpen)
            {

                if (DraggedItem != null)
                {
                    this.ViewModel.PopupText = DraggedItem.ProdName;
                }

                popup1.IsOpen = true;
            }
            Size size = new Size(popup1.ActualWidth, popup1.ActualHeight);
            // Repositioned on every move so the popup follows the pointer, in this control's
            // coordinates.
            popup1.PlacementRectangle = new Rect(e.GetPosition(this), size);

            //设置鼠标所在item为选择
            var curpoint = e.GetPosition(this.ssDataGrid);
            DataGridRow targetRow = this.ssDataGrid.TryFindFromPoint<DataGridRow>(curpoint);
            if (targetRow != null)
            {
              // Selecting the row under the pointer is what tells the mouse-up handler where to
              // drop.
              this.ssDataGrid.SelectedItem = targetRow.Item;

            }

        }
        /// <summary>
        /// 还原
        /// </summary>
        private void ResetDragDrop()
        {
            // Closes the popup as well; DraggedItem is not cleared and is overwritten by the next
            // mouse-down.
            IsDragging = false;
            this.popup1.IsOpen = false;
        }
        #endregion

        #region 计算行数
        //行数
        private int curRowCount = 0;

        //行数变化
        private void MarketDatagridBase_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double h = this.ssDataGrid.ActualHeight;
            double w = this.ssDataGrid.ActualWidth;

            // Rows fill the space below the header at about 22 pixels each: a 250 px grid with a
            // 30 px header gives 220/22 = 10 rows of 22 px, while a 260 px grid gives 230/22
            // floored to 10, so each row becomes 23 px.
            double rowsHeight = h- this.ssDataGrid.ColumnHeaderHeight;
            int curRowCount= Convert.ToInt32(Math.Floor(rowsHeight / 22));
            // When less than one 22 px row fits, neither the row height nor the stored count
            // changes.
            if (curRowCount > 0)
            {
                ssDataGrid.RowHeight = rowsHeight / curRowCount;
                this.curRowCount = curRowCount;
              
            }


        }
        #endregion
        #region 当前选中的排序的表头和排序方式     
        // 表头的时候，点击表头改变时使用
     
        //记录之前的列（注意不是之前的列头，references类型）
        private DataGridColumn sortColumn = null;

        //在行情界面，移动选中grid中的列
        public Nullable<double> MoveColumn(Double rate, Key key)
        {
           // The nullable result comes straight from the base overload, given this grid and its
           // scroll viewer.
           return MoveColumn(rate, key, ssDataGrid, this.DataGridScrollView);
        }
        #endregion
    }
}
