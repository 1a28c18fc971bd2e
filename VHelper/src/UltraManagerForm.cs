/*
 * Column names of the preempt grid (RbcPreemptGrid): each constant is the key of one column.
 */
internal static partial class UltraManagerForm
{
    internal const string ColName_PreemptType = "PreemptType";
    internal const string ColName_PreemptGateTo = "PreemptGateTo";
    internal const string ColName_PreemptGateAction = "PreemptGateAction";
}
