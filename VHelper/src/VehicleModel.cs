/*
 * Builds a vehicle model record from imported part geometry. Each dimension and offset is copied
 * as is, with missing values left null, and only the file name of the 3D model path is kept.
 */
using System;
using System.Linq;

public sealed class VehicleModel {
    public VehicleModel() {
    }

    public int Number {
        get; set;
    }
    public int Index {
        get; set;
    }
    public string File3D {
        get; set;
    }
    public double? Length {
        get; set;
    }
    public double? Width {
        get; set;
    }
    public double? ShaftLen {
        get; set;
    }
    public double? JointFront {
        get; set;
    }
    public double? AxleFront {
        get; set;
    }
    public double? AxleRear {
        get; set;
    }
    public double? JointRear {
        get; set;
    }
    public double? PartWOutPassFront {
        get; set;
    }
    public double? PartWOutPassRear {
        get; set;
    }
    public double? PosRelXOffset {
        get; set;
    }
    public double? PosRelYOffset {
        get; set;
    }
    public double? PosRelZOffset {
        get; set;
    }
    public double? Scale {
        get; set;
    }
    public double? YawAngle {
        get; set;
    }

    /// <summary>
    /// Number and Index both receive the given index, and the geometry values are copied without
    /// conversion or checks.
    /// </summary>
    public static VehicleModel CreateFrom(int index, PartGeometry VehFile) {
        return new VehicleModel() {
            Number = index,
            Index = index,
            File3D = GetFileNameOnly(VehFile.File3D),
            Length = VehFile.Length,
            Width = VehFile.Width,
            ShaftLen = VehFile.ShaftLen,
            JointFront = VehFile.JointFront,
            AxleFront = VehFile.AxleFront,
            AxleRear = VehFile.AxleRear,
            JointRear = VehFile.JointRear,
            PartWOutPassFront = VehFile.PartWOutPassFront,
            PartWOutPassRear = VehFile.PartWOutPassRear,
            PosRelXOffset = VehFile.PosRelXOffset,
            PosRelYOffset = VehFile.PosRelYOffset,
            PosRelZOffset = VehFile.PosRelZOffset,
            Scale = VehFile.Scale,
            YawAngle = VehFile.YawAngle
        };
    }

    /// <summary>
    /// Returns the text after the last backslash, forward slash or '#', and returns null or empty
    /// input unchanged. For models\bus.v3d it returns bus.v3d, and for a/b#c it returns c.
    /// </summary>
    private static string GetFileNameOnly(string path) {
        if (string.IsNullOrEmpty(path))
            return path!;

        int slashIndex = Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/'));
        int colonIndex = path.LastIndexOf('#');
        int lastSeparatorIndex = Math.Max(slashIndex, colonIndex);

        // When there is no separator, or the separator is the last character, the whole path is
        // returned instead of an empty name.
        return lastSeparatorIndex < 0 || lastSeparatorIndex == path.Length - 1 ? path : path.Substring(lastSeparatorIndex + 1);
    }
}
