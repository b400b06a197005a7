using System.Windows;

// The default styles of ButtonEx, TextBoxEx and TextBoxWithRequest are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
