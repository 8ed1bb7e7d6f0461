// Stand-in for the host's UI library: namespaces that the code imports but takes nothing from.
namespace Rhino.UI.Drawing { public static class NamespaceMarker { } }
namespace Rhino.UI.Controls { public static class NamespaceMarker { } }
namespace Rhino.UI.Controls.TreeGalleryView { public static class NamespaceMarker { } }
namespace Rhino.ApplicationSettings { public static class NamespaceMarker { } }
