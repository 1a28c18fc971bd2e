/// <summary>
/// Holds one find-and-replace rule scoped to a vehicle class, with optional comments. The
/// parameterless constructor leaves every property null. ToString joins Find, ReplaceWith and
/// VehicleClass with the same RuntimeGuard.Lookup separator and leaves Comments out.
/// </summary>
public sealed class ReplacementRule
{
    public string Find { get; set; }
    public string ReplaceWith { get; set; }
    public string VehicleClass { get; set; }
    public string Comments { get; set; }

    public ReplacementRule()
    {
    }

    public ReplacementRule(string find, string replaceWith, string vehicleClass)
    {
        Find = find;
        ReplaceWith = replaceWith;
        VehicleClass = vehicleClass;
    }

    public ReplacementRule(string find, string replaceWith, string vehicleClass, string comments)
        : this(find, replaceWith, vehicleClass)
    {
        Comments = comments;
    }

    public override string ToString()
    {
        return Find + RuntimeGuard.Lookup(1924639647) + ReplaceWith + RuntimeGuard.Lookup(1924639647) + VehicleClass;
    }
}
