// Stand-in for the client's COM.Layout: the current panel and plugin of the client's layout; the
// client shows the plugin whose id is set.
namespace COM.Layout
{
    public class Layout
    {
        private int curPluginId;

        public event LayoutOperation.CurPluginIdChanged curPluginIdChanged;

        public int CurPanelId { get; set; }

        public int CurPluginId
        {
            get { return curPluginId; }
            set
            {
                if (curPluginId == value)
                {
                    return;
                }
                curPluginId = value;
                curPluginIdChanged?.Invoke();
            }
        }
    }

    public static class LayoutOperation
    {
        public delegate void CurPluginIdChanged();

        public enum PANELTYPE
        {
            RIGHT,
            TREND = 1,
            KLINE = 2,
            SMALL_PANEL,
            SYSTEMTYPE_INDEX,
            勾选,
            Quote
        }

        public static Layout CurLayout { get; } = new Layout();
    }
}
