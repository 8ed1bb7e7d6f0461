// Stand-in for Eto.Wpf's list control handlers (DropDown, ComboBox, ListBox): as in WPF, the selection follows its item when the items change and is lost with it.
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;

namespace Eto.Wpf.Forms;

public class ListControlHandler : HeadlessHandler
{
    INotifyCollectionChanged observed;
    List<object> items = new();

    protected override object Call(MethodInfo method, string name, object[] args)
    {
        if (name == "set_DataStore")
        {
            if (observed != null)
                observed.CollectionChanged -= OnItemsChanged;
            observed = args[0] as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += OnItemsChanged;
            items = (args[0] as IEnumerable)?.Cast<object>().ToList() ?? new();
        }
        return base.Call(method, name, args);
    }

    void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var index = Get<int>("SelectedIndex");
        var selected = index >= 0 && index < items.Count ? items[index] : null;
        items = ((IEnumerable)sender).Cast<object>().ToList();
        var now = selected == null ? -1 : items.IndexOf(selected);
        if (now != index)
            Set("SelectedIndex", now);
    }
}
