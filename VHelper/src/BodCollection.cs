/*
 * A list of run records with no members of its own.
 */
using System.Collections.Generic;

public sealed class BodCollection : List<RunRecord>
{
    public BodCollection() { }
}
