/*
 * Stand-ins for the two lists moved aside in NetworkDataView.Aside.cs. Until their bodies build,
 * choosing one of them leaves the grid as it was. When NetworkDataView.Aside.cs builds, this file goes.
 */
namespace Views;

public sealed partial class NetworkDataView
{
    partial void ShowUserDefinedAttributes();

    partial void ShowDisplayTypes();
}
