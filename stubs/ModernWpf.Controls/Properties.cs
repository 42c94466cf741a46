// Stand-in for ModernWpf's assembly attributes: the XAML namespace of the controls and where their default styles are.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
