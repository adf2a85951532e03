// Stands in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit assembly (not served): its chart template lives in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
