/*
 * Browser panel tabs valued 0 to 5, each given a lowercase serialized name through EnumValueName,
 * such as "project" or "help".
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor.Panels;

internal enum BrowsersTray
{
    [EnumValueName("project")]
    Project = 0,

    [EnumValueName("explorer")]
    Explorer = 1,

    [EnumValueName("search")]
    Search = 2, 

    [EnumValueName("templates")]
    Templates = 3,

    [EnumValueName("examples")]
    Examples = 4,

    [EnumValueName("help")]
    Help = 5,
}
