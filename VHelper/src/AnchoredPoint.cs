/*
 * Holds one labelled point in 3D: an integer ID, a text label, an anchor position and an offset,
 * each read and written with no checks. Point3D is a value type, so GetAnchor and GetOffset return
 * copies. Changing a returned point leaves the stored one unchanged until the matching setter is
 * called.
 */
using System.Diagnostics;
using System.Windows.Media.Media3D;

public sealed class AnchoredPoint
{
    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Point3D anchor;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int id;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string label;

    [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Point3D offset;

    public Point3D GetAnchor()
    {
        return this.anchor;
    }

    public void SetAnchor(Point3D value)
    {
        this.anchor = value;
    }

    public int ID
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

    public string GetLabel()
    {
        return this.label;
    }

    public void SetLabel(string value)
    {
        this.label = value;
    }

    public Point3D GetOffset()
    {
        return this.offset;
    }

    public void SetOffset(Point3D value)
    {
        this.offset = value;
    }
}
