// Stand-in for Eto.Wpf's ScrollableHandler (Eto.Wpf.Forms.Controls): the handler type of Scrollable,
// so that the library can set its Border directly.
using Eto.Forms;

namespace Eto.Wpf.Forms.Controls;

public class ScrollableHandler : HeadlessHandler
{
    public BorderType Border
    {
        get => Get<BorderType>("Border");
        set => Set("Border", value);
    }
}
