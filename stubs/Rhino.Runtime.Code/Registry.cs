// Stand-in for the host's code runtime (Rhino.Runtime.Code.Registry): events of the runtime's
// registries.
namespace Rhino.Runtime.Code.Registry;

/// <summary>
/// Raised when an item is added to a registry.
/// </summary>
public delegate void ItemRegisterd<T>(T item);
