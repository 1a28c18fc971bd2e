/// <summary>
/// Immutable result of a check. Valid carries a message and a payload, while Invalid and Warning
/// carry only a message, and both report IsValid as false. IsWarning is true only for Warning.
/// </summary>
public sealed partial class ValidationResult
{
    private readonly bool _isValid;
    private readonly bool _isWarning;
    private readonly string _message;
    private readonly object _payload;

    private ValidationResult(bool isValid, string message, object payload, bool isWarning = false)
    {
        _isValid = isValid;
        _message = message;
        _payload = payload;
        _isWarning = isWarning;
    }

    public bool IsValid()
    {
        return _isValid;
    }

    public bool IsWarning()
    {
        return _isWarning;
    }

    public string GetMessage()
    {
        return _message;
    }

    public object GetPayload()
    {
        return _payload;
    }

    public bool IsSuccess() => IsValid();

    public bool Succeeded() => IsValid();

    public object GetItem() => GetPayload();

    public object GetResult() => GetPayload();

    public object GetValue() => GetPayload();

    internal static ValidationResult Valid(string message, object payload)
    {
        return new ValidationResult(true, message, payload, false);
    }

    internal static ValidationResult Invalid(string message)
    {
        return new ValidationResult(false, message, null, false);
    }

    /// <summary>
    /// A warning still fails IsValid, so callers must test IsWarning to tell it apart from an
    /// error.
    /// </summary>
    internal static ValidationResult Warning(string message)
    {
        return new ValidationResult(false, message, null, true);
    }
}
