/*
 * Holds one route segment as a mutable record: an ID, a name, and start and end points, each given
 * as a link ID plus a position on that link, with separate cumulative start and end positions.
 * Each property reads or writes its private field directly, with no validation and no derived
 * values. ToString gives a short text summary of the segment.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

public sealed class RouteSegment2
{
  /// <summary>
  /// Backing fields are hidden from the debugger, so watch windows list each value once, through
  /// its property.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private long id;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private string name;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private long startLinkId;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private double startLinkPos;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private long endLinkId;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private double endLinkPos;
  /// <summary>
  /// The cumulative positions are stored on their own; nothing here computes them from StartLinkPos
  /// or EndLinkPos or checks that they agree.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private double cumulativeStartLinkPos;
  [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
  private double cumulativeEndLinkPos;
  public RouteSegment2()
  {
  }
  public long ID
  {
    get
    {
      return this.id;
    }
    set
    {
      this.id = value;
    }
  }
  public string Name
  {
    get
    {
      return this.name;
    }
    set
    {
      this.name = value;
    }
  }
  public long StartLinkID
  {
    get
    {
      return this.startLinkId;
    }
    set
    {
      this.startLinkId = value;
    }
  }
  public double StartLinkPos
  {
    get
    {
      return this.startLinkPos;
    }
    set
    {
      this.startLinkPos = value;
    }
  }
  public long EndLinkID
  {
    get
    {
      return this.endLinkId;
    }
    set
    {
      this.endLinkId = value;
    }
  }
  public double EndLinkPos
  {
    get
    {
      return this.endLinkPos;
    }
    set
    {
      this.endLinkPos = value;
    }
  }
  public double CumulativeStartLinkPos
  {
    get
    {
      return this.cumulativeStartLinkPos;
    }
    set
    {
      this.cumulativeStartLinkPos = value;
    }
  }
  public double CumulativeEndLinkPos
  {
    get
    {
      return this.cumulativeEndLinkPos;
    }
    set
    {
      this.cumulativeEndLinkPos = value;
    }
  }
  /// <summary>
  /// Positions are left out of the text. For example, ID 7, Name "Ramp" and links 3 and 9 give "#7
  /// Ramp from link 3 to 9", and a null Name just leaves a double space.
  /// </summary>
  public override string ToString()
  {
    return string.Format("#{0} {1} from link {2} to {3}", ID, Name, StartLinkID, EndLinkID);
  }
}
