using HSUCF.WPF.Core;

namespace H5SDK.QuotaModule.ViewModel
{
    public class AddStockViewModel : ViewModelBase
    {
    }
}
