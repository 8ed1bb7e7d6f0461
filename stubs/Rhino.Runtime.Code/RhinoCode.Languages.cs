// Stand-in for the host's code runtime (Rhino.Runtime.Code.RhinoCode): the language registry.
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code;

public static partial class RhinoCode
{
    public static LanguageRegistry Languages { get; } = new();
}
