// Stand-in for the ActiproSoftware WPF controls: maps their XAML schemas to the stand-in's namespaces.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/shared", "ActiproSoftware.Windows.Controls.Navigation")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/charts", "ActiproSoftware.Windows.Controls.Charts")]
