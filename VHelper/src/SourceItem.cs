/*
 * What an item-changed notification of a network session is about: everything, the session state,
 * or an edit made through the network editor.
 */
internal enum SourceItem
{
    All,
    State,
    Editor
}
