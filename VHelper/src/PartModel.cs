/*
 * Carries the geometry of one vehicle part as nullable values. Create builds it from a
 * PartGeometry: it copies every measurement and offset unchanged, sets both Number and Index to
 * the given number, and shortens the 3D file reference to its last segment through GetFileName.
 * Apart from Create, the members are plain settable properties with no validation.
 */
using System;

public sealed class PartModel
{
    private int number;
    private int index;
    private string? file3D;
    private double? length;
    private double? width;
    private double? shaftLen;
    private double? jointFront;
    private double? axleFront;
    private double? axleRear;
    private double? jointRear;
    private double? partWOutPassFront;
    private double? partWOutPassRear;
    private double? posRelXOffset;
    private double? posRelYOffset;
    private double? posRelZOffset;
    private double? scale;
    private double? yawAngle;

    #region API-VISSIM VHelper
    public int Number { get => this.number; set => this.number = value; }
    public int Index { get => this.index; set => this.index = value; }
    public string? File3D { get => this.file3D; set => this.file3D = value; }
    public double? Length { get => this.length; set => this.length = value; }
    public double? Width { get => this.width; set => this.width = value; }
    public double? ShaftLen { get => this.shaftLen; set => this.shaftLen = value; }
    public double? JointFront { get => this.jointFront; set => this.jointFront = value; }
    public double? AxleFront { get => this.axleFront; set => this.axleFront = value; }
    public double? AxleRear { get => this.axleRear; set => this.axleRear = value; }
    public double? JointRear { get => this.jointRear; set => this.jointRear = value; }
    public double? PartWOutPassFront { get => this.partWOutPassFront; set => this.partWOutPassFront = value; }
    public double? PartWOutPassRear { get => this.partWOutPassRear; set => this.partWOutPassRear = value; }
    public double? PosRelXOffset { get => this.posRelXOffset; set => this.posRelXOffset = value; }
    public double? PosRelYOffset { get => this.posRelYOffset; set => this.posRelYOffset = value; }
    public double? PosRelZOffset { get => this.posRelZOffset; set => this.posRelZOffset = value; }
    public double? Scale { get => this.scale; set => this.scale = value; }
    public double? YawAngle { get => this.yawAngle; set => this.yawAngle = value; }

    /// <summary>
    /// Index starts equal to Number, so a caller that needs a different index must set it
    /// afterwards. Nulls in p pass through, so an absent measurement stays null rather than
    /// becoming zero. p itself must not be null, because its members are read directly.
    /// </summary>
    public static PartModel Create(int number, PartGeometry p)
    {
        return new PartModel
        {
            Number = number,
            Index = number,
            File3D = GetFileName(p.File3D),
            Length = p.Length,
            Width = p.Width,
            ShaftLen = p.ShaftLen,
            JointFront = p.JointFront,
            AxleFront = p.AxleFront,
            AxleRear = p.AxleRear,
            JointRear = p.JointRear,
            PartWOutPassFront = p.PartWOutPassFront,
            PartWOutPassRear = p.PartWOutPassRear,
            PosRelXOffset = p.PosRelXOffset,
            PosRelYOffset = p.PosRelYOffset,
            PosRelZOffset = p.PosRelZOffset,
            Scale = p.Scale,
            YawAngle = p.YawAngle,
        };
    }

    /// <summary>
    /// Returns the text after whichever comes last of a backslash, a forward slash or a '#'. Null
    /// and empty input are returned unchanged.
    /// </summary>
    private static string? GetFileName(string? s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }
        // Both separator styles are checked so that paths written with either one work.
        // LastIndexOf gives -1 when a character is absent, so Max picks whichever separator
        // exists.
        int slash = Math.Max(s.LastIndexOf('\\'), s.LastIndexOf('/'));
        int hash = s.LastIndexOf('#');
        // Example: for "parts/bus.v3d#body", slash is 5 and hash is 13, so cut is 13 and "body" is
        // returned. For "parts/bus.v3d", cut is 5 and "bus.v3d" is returned.
        int cut = Math.Max(slash, hash);
        // When there is no separator (cut is -1), or the string ends in one, the whole string is
        // kept, so a trailing separator never yields an empty name; for example, "models/" comes
        // back as "models/".
        return cut < 0 || cut == s.Length - 1 ? s : s.Substring(cut + 1);
    }
        
    #endregion
}
