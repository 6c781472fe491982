namespace H5SDK.QuotaModule.Cfg
{
    /// <summary>
    /// Grid style switching by theme. The module ships one plain grid style (Themes/QuotaResources.xaml)
    /// for every theme, so the current style already applies and there is nothing to switch.
    /// </summary>
    public static class GlobalAction
    {
        public static void ChangeDataGridSryle(string quotaTypeName, string themeStr)
        {
        }
    }
}
