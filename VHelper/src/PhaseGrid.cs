/*
 * Exports signal phases by giving each known column a function that reads one value from an
 * RBCPhase row. The constructor passes the file name straight to GridBase. The override registers
 * one lambda per column, so adding a column to the export means adding one WriteColumnFunc line
 * here.
 */
using System.Diagnostics.CodeAnalysis;
using VHelper.Core.Application;

public sealed class PhaseGrid: GridBase<VHelper.RBCPhase>
{
    public PhaseGrid(string fileName): base(fileName)
    {
    }

    /// <summary>
    /// Populate the mapping
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        // Column keys and property names do not always match: Phasennummer reads Number, Gelb reads
        // Yellow, VehicleExtension reads VehExtension, Afcrlz reads AfcRelativeGreenStart, and
        // Vehicle and Bicycle read the detector properties. Check both sides when adding or
        // renaming a column.
        WriteColumnFunc(KnownColumn.Anlage, phase => phase.Anlage);
        WriteColumnFunc(KnownColumn.Phasennummer, phase => phase.Number);
        WriteColumnFunc(KnownColumn.MinimumRed, phase => phase.MinimumRed);
        WriteColumnFunc(KnownColumn.MinGreen, phase => phase.MinGreen);
        WriteColumnFunc(KnownColumn.Gelb, phase => phase.Yellow);
        WriteColumnFunc(KnownColumn.Afcrlz, phase => phase.AfcRelativeGreenStart);
        WriteColumnFunc(KnownColumn.Max1, phase => phase.Max1);
        WriteColumnFunc(KnownColumn.Max2, phase => phase.Max2);
        WriteColumnFunc(KnownColumn.MaxAddOnTime, phase => phase.MaxAddOnTime);
        WriteColumnFunc(KnownColumn.MaxSwitchOffTime, phase => phase.MaxSwitchOffTime);
        WriteColumnFunc(KnownColumn.Stagger, phase => phase.Stagger);
        WriteColumnFunc(KnownColumn.VehicleExtension, phase => phase.VehExtension);
        WriteColumnFunc(KnownColumn.MaxPayment, phase => phase.MaxPayment);
        WriteColumnFunc(KnownColumn.Vehicle, phase => phase.VehicleDetector);
        WriteColumnFunc(KnownColumn.Bicycle, phase => phase.BicycleDetector);
    }
}
