/*
 * Bindable state for a block view, made of a content string, block lists and a button visibility.
 * Every property reads and writes through ViewModelBase's GetValue and SetValue keyed by a lambda
 * naming that property, so the class declares no backing fields and relies on the base class for
 * storage.
 */
using COM.Model;
using HSUCF.WPF.Core;
using System.Collections.Generic;
using System.Windows;


namespace H5SDK.QuotaModule.Control.ViewModel
{
    public class BlockCtrlViewModel : ViewModelBase
    {
        public string BlockContent
        {
            get { return GetValue(() => BlockContent); }
            set { SetValue(() => BlockContent, value); }
        }




        public List<BlockMber> Blockmembers
        {
            get { return GetValue(() => Blockmembers); }
            set { SetValue(() => Blockmembers, value); }
        }

        public BlockInfo BlockInfo
        {
            get { return GetValue(() => BlockInfo); }
            set { SetValue(() => BlockInfo, value); }
        }

        public List<BlockInfo> BlockAllInfos
        {
            get { return GetValue(() => BlockAllInfos); }
            set { SetValue(() => BlockAllInfos, value); }
        }

        public Visibility BtVisible
        {
            get { return GetValue(() => BtVisible); }
            set { SetValue(() => BtVisible, value); }
        }

    }
}
