/*
 * How the main window's status alert shows a message: Info by default, Success, or Warning.
 */
namespace Views
{
    public enum MessageSeverity
    {
        Info,
        Success,
        Warning
    }
}
