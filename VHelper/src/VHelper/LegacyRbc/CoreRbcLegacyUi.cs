/*
 * Provides view models for showing legacy signal-timing settings in a property grid. The Category
 * attribute groups the rows and ReadOnly stops them from being edited in the grid. The setters are
 * internal, so only this assembly can fill the values. The raw cycle length and offset numbers are
 * hidden from the grid, which shows them through string properties built from them.
 */
namespace VHelper.LegacyRbc {
    public sealed class GlobalSettings {
        [System.ComponentModel.Category("Globals")]
        [System.ComponentModel.ReadOnly(true)]
        public LagType OffsetReference { get; internal set; } = LagType.LeadGreen;
        public GlobalSettings() {}
        [System.ComponentModel.Category("Globals")]
        [System.ComponentModel.ReadOnly(true)]
        public TransitionKind TransitionMode { get; internal set; }
    }
    public sealed class PatternSettings {
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public MaxGreenKind MaxGreenMode { get; internal set; } = MaxGreenKind.FIXED;
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public PedPermKind PedPermMode { get; internal set; } = PedPermKind.SHOW_WALK;
        public PatternSettings() {}
        /// <summary>
        /// Browsable(false) keeps the raw integers out of the grid; the grid shows them through
        /// CycleLength and Offset instead.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int cyLen { get; internal set; }
        [System.ComponentModel.Browsable(false)]
        public int OffsetValue { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public string CycleLength { get { return cyLen.ToString(); } }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public string Offset { get { return OffsetValue.ToString(); } }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public PermissiveKind PermissiveMode { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public WalkRestKind WalkRestMode { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public ForceOffKind ExplicitForceOffs { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public ForceOffKind ExplicitPermissives { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public AltPatternDefinition AltPattern1 { get; internal set; }
        [System.ComponentModel.Category("Pattern")]
        [System.ComponentModel.ReadOnly(true)]
        public AltPatternDefinition AltPattern2 { get; internal set; }
    }
}
