/*
 * A list-box entry that shows one block and lets the user pick a sub-block from a cascading
 * context menu on a button. The constructor installs a new BlockCtrlViewModel, copies the block's
 * name, children and members into it, and keeps the owning HsListBox and its selection handler.
 * When the button loads, a menu tree is built from the block's children, and only entries whose
 * block has members react to clicks. Clicking such an entry shows that block's name and members,
 * selects this item in the owning list with the stored handler detached, and then calls that
 * handler once itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using H5SDK.QuotaModule.Control.ViewModel;
using HSUCF.WPF.Controls;
using COM.Model;
namespace H5SDK.QuotaModule.Control.View
{
    /// <summary>
    /// BlockItemCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class BlockItemCtrl : ListBoxItem
    {
        /// <summary>
        /// Owning list and its selection handler, kept so that blockMenu_Click can select this item
        /// and notify the owner directly.
        /// </summary>
        HsListBox marketMenu = null;
        SelectionChangedEventHandler menuChangedCall = null;
        public BlockCtrlViewModel ViewModel
        {
            get { return DataContext as BlockCtrlViewModel; }
            set { DataContext = value; }
        }
        public BlockItemCtrl(HsListBox marketmenu, SelectionChangedEventHandler MenuChangedCall, BlockInfo block)
        {
            // The view model must be assigned before SetBlocks, because ViewModel reads
            // DataContext and would be null otherwise.
            InitializeComponent();
            this.ViewModel = new BlockCtrlViewModel();
            SetBlocks(block);
            this.marketMenu = marketmenu;
            this.menuChangedCall = MenuChangedCall;           
        }
        public void SetBlocks(BlockInfo block)
        {
            ViewModel.BlockInfo = block;
            ViewModel.BlockContent = block.Name;
            ViewModel.BlockAllInfos = block.Children;
            // A block that has members shows them at once and hides the menu button. A block
            // without members shows the button, so a sub-block must be chosen from the menu.
            if (block.MemChildren.Count > 0)
            {
                ViewModel.Blockmembers = block.MemChildren;
                ViewModel.BtVisible = Visibility.Collapsed;
            }
            else
            {
                ViewModel.BtVisible = Visibility.Visible;
            }
        }
        private void HsButton_Click(object sender, RoutedEventArgs e)
        {
            (sender as HsButton).ContextMenu.IsOpen = true;
        }
        private void HsButton_Loaded(object sender, RoutedEventArgs e)
        {
            HsButton bt = sender as HsButton;
            HsContextMenu hm = new HsContextMenu();
            hm.IsPolygonVisible = Visibility.Collapsed;

            // This rebuilds the menu on every load and resets the shown name to the block's own
            // name, which replaces any name chosen earlier through blockMenu_Click.
            ViewModel.BlockContent = ViewModel.BlockInfo.Name;
            ViewModel.BlockAllInfos = ViewModel.BlockInfo.Children;
            foreach (var item in ViewModel.BlockAllInfos)
            {
                MenuItem menuitem = new MenuItem();
                hm.Items.Add(menuitem);
                CreateMenuItem(item, menuitem);
            }
            bt.ContextMenu = hm;
            // The menu is created closed and only opens through HsButton_Click.
            hm.IsOpen = false;
        }

        /// <summary>
        /// Recurses through Children, so the menu is as deep as the block tree. A block with both
        /// members and children gets a click handler as well as a submenu.
        /// </summary>
        private void CreateMenuItem(BlockInfo item, MenuItem menuitem)
        {
            menuitem.Header = item.Name;
            menuitem.Tag = item;
            if (item.MemChildren.Count > 0)
            {
                menuitem.Click += blockMenu_Click;
            }
            if (item.Children.Count > 0)
            {
                foreach (var it in item.Children)
                {
                    MenuItem submenu = new MenuItem();
                    menuitem.Items.Add(submenu);
                    CreateMenuItem(it, submenu);
                }
            }
        }

        private void blockMenu_Click(object sender, RoutedEventArgs e)
        {
            var block = (sender as MenuItem).Tag as BlockInfo ;
            ViewModel.BlockContent = block.Name;
            ViewModel.Blockmembers = block.MemChildren;
            // The stored handler is detached while SelectedItem changes so the assignment does not
            // trigger it. It is then invoked once with null event args, so the handler must cope
            // with that.
            marketMenu.SelectionChanged -= menuChangedCall;
            marketMenu.SelectedItem = this;
            marketMenu.SelectionChanged += menuChangedCall;
            menuChangedCall.Invoke(marketMenu, null);
        }

        private void HsButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Handling this stops the default right-click opening, which leaves HsButton_Click as
            // the only way to show the menu.
            e.Handled = true;
        }      

        private void blockctrl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While Tag is null, every press on the item is swallowed and opens the button's menu
            // instead of selecting the item.
            if (Tag == null)
            {
                e.Handled = true;
                HsButton bt = TreeHelper.FindChild<HsButton>(this, "HsButton");
                HsButton_Click(bt, null);
            }
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Border bd = e.Source as Border;
            // Presses that come from the "backGroung" border are swallowed. Presses from any
            // other border go through.
            if (bd != null && bd.Name == "backGroung")
            {
                e.Handled = true;
            }
        }
    }
}
