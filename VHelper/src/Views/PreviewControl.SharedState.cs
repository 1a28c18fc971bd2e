/*
 * The preview's tooltip converter: a chart bar carries its phase description as its tag (see
 * ChartBuilder.DrawInterval), and the hover shows that text; anything else shows no tooltip.
 */
namespace Views
{
    public sealed partial class PreviewControl
    {
        private sealed partial class SharedState
        {
            public object Convert(object item)
            {
                return item as string;
            }
        }
    }
}
