/*
 * Describes a route by its ID, its end values, an edge sequence text and an ordered list of link
 * IDs. It can test whether a given run of links appears unbroken in that list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public sealed class Route
{
    public long ID { get ; set; }
    public long FromPNR { get ; set; }
    public long ToPNR { get; set; }
    public string EdgeSequence { get ; set; }
    public List<string> LinkSequenceID { get ; set; } = new List<string>();

    /// <summary>
    /// Whether the sequence exists
    /// </summary>
    public bool ContainsLinkSequence(string[] arr)
    {
        var cont = false;
        // Tries each start i at which arr still fits: 5 links and arr of 2 give starts 0 to 3. A
        // longer arr gives no starts, and an empty arr never reaches the return inside, so both
        // give false.
        for (var i = 0; i <= LinkSequenceID.Count - arr.Length; i++)
        {
            for (int j = 0, k = i; j < arr.Length; j++, k++)
            {
                if (arr[j] != LinkSequenceID[k]) break;
                if (j == arr.Length - 1) return true;
            }
        }

        return cont;
    }
}
