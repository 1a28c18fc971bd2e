/*
 * A second named message table (Resource2.MessageSelect.X), read from Resource2.resx beside this file
 * (embedded under this class's name, keys "MessageSelect.<name>"). It holds the keys the built
 * windows name: the file dialog title of the detector window.
 */
using System.Resources;

namespace Views
{
    internal static class Resource2
    {
        private static readonly ResourceManager resources = new ResourceManager(typeof(Resource2));

        internal static class MessageSelect
        {
            internal static string select => resources.GetString("MessageSelect." + nameof(select));
        }
    }
}
