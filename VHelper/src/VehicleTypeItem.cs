/*
 * A display row describing one vehicle composition for a WPF view. It consists mostly of plain
 * properties backed by fields, plus a factory that fills a row from SignalSettings and the
 * network's vehicle types. The colour is stored twice, as a brush for drawing and as text for
 * showing the channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using VHelper;

public sealed class VehicleTypeItem : UsageRowBase
{
    public int UsedBy
    {
        get
        {
            return usedBy;
        }
        set
        {
            usedBy = value;
        }
    }

    public string Usage
    {
        get
        {
            return usage;
        }
        set
        {
            usage = value;
        }
    }

    public int Number
    {
        get
        {
            return number;
        }
        set
        {
            number = value;
        }
    }

    public int ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public string VehicleTypeIds
    {
        get
        {
            return vehicleTypeIds;
        }
        set
        {
            vehicleTypeIds = value;
        }
    }

    public bool UseVehicleTypeColor
    {
        get
        {
            return useVehicleTypeColor;
        }
        set
        {
            useVehicleTypeColor = value;
        }
    }

    public SolidColorBrush ColorBrush
    {
        get
        {
            return colorBrush;
        }
        set
        {
            colorBrush = value;
        }
    }

    public string ColorText
    {
        get
        {
            return colorText;
        }
        set
        {
            colorText = value;
        }
    }

    /// <summary>
    /// Returns the list given to SetVehicleTypeRows as is, or null if it was never set.
    /// </summary>
    public IReadOnlyList<VehicleTypeRow> GetVehicleTypeRows()
    {
        return vehicleTypeRows;
    }

    public void SetVehicleTypeRows(IReadOnlyList<VehicleTypeRow> a)
    {
        vehicleTypeRows = a;
    }

    /// <summary>
    /// a becomes the row's Number. The rows cover only allowed IDs whose type Category contains
    /// "LV", matched case-sensitively. Each row is built from the type's position in d.VehicleTypes
    /// and the type itself. Looking up an ID that d.VehicleTypes does not hold fails inside the
    /// query.
    /// </summary>
    public static VehicleTypeItem CreateFromComposition(int a, SignalSettings b, VISSIMNetwork d)
    {
        List<VehicleTypeRow> list = (
            from typeId in b.AllowedIds
            select d.VehicleTypes[typeId] into type
            where type.Category.Contains("LV")
            select type into type
            select VehicleTypeRow.FromVehicleType(d.VehicleTypes.IndexOf(type), type, d)).ToList<VehicleTypeRow>();

        System.Windows.Media.Color color = b.Color;
        VehicleTypeItem resultRow = new VehicleTypeItem();
        resultRow.Number = a;
        resultRow.ID = b.ID;
        resultRow.Name = b.Name;
        // Lists every allowed ID, including those dropped from the rows, so [100, 200] becomes
        // "100;200".
        resultRow.VehicleTypeIds = string.Join(";", b.AllowedIds);
        resultRow.UseVehicleTypeColor = b.UseVehicleTypeColor;
        resultRow.ColorBrush = new SolidColorBrush(color);
        // The channels are in A, R, G, B order, so opaque red gives "255, 255, 0, 0".
        resultRow.ColorText = string.Format("{0}, {1}, {2}, {3}", new object[]
        {
            color.A,
            color.R,
            color.G,
            color.B
        });
        resultRow.SetVehicleTypeRows(list);
        return resultRow;
    }

    private int usedBy;
    private string usage;
    private int number;
    private int id;
    private string name;
    private string vehicleTypeIds;
    private bool useVehicleTypeColor;
    private SolidColorBrush colorBrush;
    private string colorText;
    private IReadOnlyList<VehicleTypeRow> vehicleTypeRows;
}
