public sealed partial class ValidationResult
{
    /// <summary>
    /// Null texts become empty strings, so FirstText and SecondText are never null, while the
    /// numbers keep null as given.
    /// </summary>
    public ValidationResult(
        int? firstNumber,
        int? secondNumber,
        string firstText,
        string secondText,
        ConnectorEnums.ComparisonResult kind)
    {
        this.firstNumber = firstNumber;
        this.secondNumber = secondNumber;
        this.firstText = firstText ?? string.Empty;
        this.secondText = secondText ?? string.Empty;
        this.kind = kind;
    }

    public int? FirstNumber => firstNumber;

    public int? SecondNumber => secondNumber;

    public string FirstText => firstText;

    public string SecondText => secondText;

    public ConnectorEnums.ComparisonResult Kind => kind;

    /// <summary>
    /// IgnoredNumericFormat gets a fixed sentence; every other kind shows its enum member name via
    /// ToString().
    /// </summary>
    public string Status => Kind == ConnectorEnums.ComparisonResult.IgnoredNumericFormat
        ? "Ignored temporary Excel number format"
        : Kind.ToString();

    /// <summary>
    /// All fields are readonly, so a result cannot change after construction.
    /// </summary>
    private readonly int? firstNumber;

    private readonly int? secondNumber;

    private readonly string firstText;

    private readonly string secondText;

    private readonly ConnectorEnums.ComparisonResult kind;
}
