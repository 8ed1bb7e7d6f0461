/*
 * Holds the optional menu and dashboard controllers. Either may be null.
 */
namespace RhinoCodeEditor.Editor;

internal interface IControlBoard
{
    IControlMenu? MenuController { get; }
    IControlDashboard? DashboardController { get; }
}
