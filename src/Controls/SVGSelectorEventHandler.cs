/*
 * Callback that passes an SVGSelector together with an Appearance value from the Rhino code
 * display API.
 */
using Rhino.Runtime.Code.Display;

namespace RhinoCodeEditor.Controls;

public delegate void SVGSelectorEventHandler(SVGSelector selector, Appearance appearance);
