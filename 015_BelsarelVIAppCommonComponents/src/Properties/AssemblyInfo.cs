using System.Windows;

// Control styles (FramelessWindow's) are looked up in this assembly's Themes/Generic.xaml; there
// are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
