/*
 * Registers, for one signal phase, the value functions a grid uses to read each column from an
 * RBCPhase row. The constructor only stores the phase number. The PopulateCellValueProviderMap
 * override copies that number into a PhaseContext and binds every column key to a method on that
 * one context, so all mapped functions share the same phase. A phase number outside 1 to 8 leaves
 * the map empty.
 */
using System;
using System.Windows;
using VHelper;

public sealed partial class PhaseCellValueProvider : GridBase<RBCPhase>
{
    /// <summary>
    /// The phase number is only stored here and is not checked; the range test happens when the map
    /// is filled.
    /// </summary>
    public PhaseCellValueProvider(string configSheet, int phaseNumber) : base(configSheet)
    {
        this.phaseNumber = phaseNumber;
    }

    /// <summary>
    /// The context is created before the range test but is only given the phase number and used
    /// when the number lies in 1 to 8. For phase 0 or 9, for example, no provider is mapped at all.
    /// </summary>
    protected override void PopulateCellValueProviderMap()
    {
        PhaseCellValueProvider.PhaseContext context = new PhaseCellValueProvider.PhaseContext();
        // Both ends are inclusive, so 1 and 8 pass, and 0 and 9 fail.
        bool flag = this.phaseNumber < 1 || this.phaseNumber > 8;
        if (!flag)
        {
            // Every delegate below is bound to this single context object, so the phase number
            // must be set before the first mapping and is shared by all of them.
            context.PhaseNumber = this.phaseNumber;
            // Each call pairs a column key from RuntimeGuard.Lookup with a context method that
            // takes an RBCPhase and returns the cell value as object.
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924353858), new Func<VHelper.RBCPhase, object>(context.ydb));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354225), new Func<VHelper.RBCPhase, object>(context.ydc));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354222), new Func<VHelper.RBCPhase, object>(context.ydd));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354181), new Func<VHelper.RBCPhase, object>(context.yde));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352997), new Func<VHelper.RBCPhase, object>(context.ydf));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354288), new Func<VHelper.RBCPhase, object>(context.ydg));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352981), new Func<VHelper.RBCPhase, object>(context.ydh));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354284), new Func<VHelper.RBCPhase, object>(context.ydi));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354267), new Func<VHelper.RBCPhase, object>(context.ydj));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354102), new Func<VHelper.RBCPhase, object>(context.ydk));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354086), new Func<VHelper.RBCPhase, object>(context.ydl));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354079), new Func<VHelper.RBCPhase, object>(context.ydm));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352355), new Func<VHelper.RBCPhase, object>(context.ydn));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352343), new Func<VHelper.RBCPhase, object>(context.ydo));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354058), new Func<VHelper.RBCPhase, object>(context.ydp));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354157), new Func<VHelper.RBCPhase, object>(context.ydq));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352530), new Func<VHelper.RBCPhase, object>(context.ydr));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924353202), new Func<VHelper.RBCPhase, object>(context.yds));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352848), new Func<VHelper.RBCPhase, object>(context.ydt));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352835), new Func<VHelper.RBCPhase, object>(context.ydu));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924353197), new Func<VHelper.RBCPhase, object>(context.ydv));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354143), new Func<VHelper.RBCPhase, object>(context.ydw));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354124), new Func<VHelper.RBCPhase, object>(context.ydx));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354493), new Func<VHelper.RBCPhase, object>(context.ydy));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924354479), new Func<VHelper.RBCPhase, object>(context.ydz));
            base.MapCellValueProvider(RuntimeGuard.Lookup(1924352925), new Func<VHelper.RBCPhase, object>(context.yea));
        }
    }

    /// <summary>
    /// Readonly, so the phase a provider serves is fixed when it is constructed.
    /// </summary>
    private readonly int phaseNumber;

    private sealed partial class PhaseContext
    {
        /// <summary>
        /// A public field copied from the provider's phaseNumber, so the delegates bound to this
        /// context carry the phase with them.
        /// </summary>
        public int PhaseNumber;
    }
}
