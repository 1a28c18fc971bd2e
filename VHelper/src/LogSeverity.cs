/*
 * How serious a logged message is (ProcessError entries of a collecting logger).
 */
internal enum LogSeverity
{
    Info,
    Warning,
    Error
}
