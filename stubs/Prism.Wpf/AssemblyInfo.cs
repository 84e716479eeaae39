// Stand-in for Prism.Wpf: plain stand-in; maps the Prism XAML namespace onto this assembly's namespaces.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Services.Dialogs")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Commands")]
