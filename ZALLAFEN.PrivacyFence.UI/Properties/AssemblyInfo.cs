using System.Windows;

// The default styles of the controls, MetroSelectableButton's among them, are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
