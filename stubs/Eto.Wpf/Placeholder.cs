namespace Eto.Wpf;
