// Stand-in for the few System.Windows (WPF) types the library touches through ToNative():
// plain objects that only keep what the code sets on them.
using System.Collections.ObjectModel;

namespace System.Windows
{
    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyProperty
    {
        /// <summary>
        /// WPF creates dependency properties only through DependencyProperty.Register; this public
        /// constructor just keeps a name.
        /// </summary>
        public DependencyProperty(string name) => Name = name;

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public Collection<ResourceDictionary> MergedDictionaries { get; } = new();
    }

    public class Setter
    {
        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; }
        public object Value { get; }
    }

    public class Style
    {
        public Style(Type targetType, Style basedOn = null)
        {
            TargetType = targetType;
            BasedOn = basedOn;
        }

        public Type TargetType { get; }
        public Style BasedOn { get; }
        public Collection<Setter> Setters { get; } = new();
    }

    public class FrameworkElement
    {
        public ResourceDictionary Resources { get; } = new();
        public object Tag { get; set; }
    }

    public class Window : FrameworkElement
    {
        public string Title { get; set; }
    }

    public static class SystemParameters
    {
        public static object VerticalScrollBarWidthKey { get; } = "VerticalScrollBarWidthKey";
    }

    public class Application
    {
        public static Application Current { get; } = new();

        public ResourceDictionary Resources { get; } = new();

        /// <summary>
        /// Looks only at keys set directly on Resources, so an unset key gives null; WPF's
        /// TryFindResource also searches merged dictionaries and theme and system resources.
        /// </summary>
        public object TryFindResource(object key) => Resources.TryGetValue(key, out var value) ? value : null;
    }
}

namespace System.Windows.Media
{
    public class Brush
    {
        public string Name { get; init; }
    }

    public static class Brushes
    {
        public static Brush Transparent { get; } = new() { Name = "Transparent" };
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty BorderThicknessProperty = new("BorderThickness");
        public static readonly DependencyProperty BackgroundProperty = new("Background");

        public Media.Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Media.Brush Background { get; set; }
        public Thickness Padding { get; set; }
    }

    public class TextBox : Control
    {
    }

    public class DataGrid : Control
    {
        public Style RowStyle { get; set; }
        public Style CellStyle { get; set; }
    }

    public class DataGridRow : Control
    {
    }

    public class DataGridCell : Control
    {
    }
}
