/// <summary>
/// Where a result row's values come from. ResultRecord.IsModeTwo tests for Code, which is 2.
/// </summary>
internal enum ResultStatus
{
    Input,
    Profile,
    Code,
    Measured
}
