/*
 * Theme callbacks: one passes a Theme, and the other signals that the registry's active theme
 * changed.
 */
namespace RhinoCodeEditor.Themes;

public delegate void ThemeChanged(Theme theme);

internal delegate void ThemeRegistryActiveThemeHandler();
