// Stand-in for the host's code runtime: namespaces that the code imports but takes nothing from.
namespace Rhino.Runtime.Code.Definitions { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Devices { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Servers { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Observers { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Interfaces { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Exceptions { public static class NamespaceMarker { } }
namespace Rhino.Runtime.Code.Document { public static class NamespaceMarker { } }
