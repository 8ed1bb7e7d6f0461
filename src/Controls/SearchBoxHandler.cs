/*
 * Callback carrying the SearchBox that raised it and its current search term.
 */
namespace RhinoCodeEditor.Controls;

internal delegate void SearchBoxHandler(SearchBox box, string term);
