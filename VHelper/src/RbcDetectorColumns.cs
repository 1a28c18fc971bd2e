/*
 * Supplies the column setup for a file-backed grid of RBCVehDetector records. The constructor only
 * passes the file path to the base grid. The overridden PopulateCellValueProviderMap registers
 * twelve column keys, each paired with a getter that turns a detector into a cell value. Keys come
 * from RuntimeGuard.Lookup called with fixed integer arguments, and the getter delegates are
 * cached in static fields of a nested class.
 */
using System;
using System.Linq;
using VHelper;

public sealed partial class RbcDetectorColumns : GridBase<VHelper.RBCVehDetector>
{
    /// <summary>
    /// Holds no state of its own and hands the path straight to the base constructor.
    /// </summary>
    public RbcDetectorColumns(string filePath) : base(filePath)
    {
    }

    protected override void PopulateCellValueProviderMap()
    {
        // Each line creates its getter delegate only while the cached static field is still null.
        // The twelve delegates are therefore created once and then shared by every
        // RbcDetectorColumns instance and every later call.
        Register(RuntimeGuard.Lookup(1924354448), GetterCache.Getter01 ?? (GetterCache.Getter01 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn01)));
        Register(RuntimeGuard.Lookup(1924523489), GetterCache.Getter02 ?? (GetterCache.Getter02 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn02)));
        Register(RuntimeGuard.Lookup(1924356168), GetterCache.Getter03 ?? (GetterCache.Getter03 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn03)));
        Register(RuntimeGuard.Lookup(1924356543), GetterCache.Getter04 ?? (GetterCache.Getter04 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn04)));
        Register(RuntimeGuard.Lookup(1924356526), GetterCache.Getter05 ?? (GetterCache.Getter05 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn05)));
        Register(RuntimeGuard.Lookup(1924356504), GetterCache.Getter06 ?? (GetterCache.Getter06 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn06)));
        Register(RuntimeGuard.Lookup(1924356596), GetterCache.Getter07 ?? (GetterCache.Getter07 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn07)));
        Register(RuntimeGuard.Lookup(1924356007), GetterCache.Getter08 ?? (GetterCache.Getter08 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn08)));
        Register(RuntimeGuard.Lookup(1924352617), GetterCache.Getter09 ?? (GetterCache.Getter09 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn09)));
        Register(RuntimeGuard.Lookup(1924352603), GetterCache.Getter10 ?? (GetterCache.Getter10 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn10)));
        Register(RuntimeGuard.Lookup(1924356591), GetterCache.Getter11 ?? (GetterCache.Getter11 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn11)));
        Register(RuntimeGuard.Lookup(1924356574), GetterCache.Getter12 ?? (GetterCache.Getter12 = new Func<VHelper.RBCVehDetector, object>(GetterCache.Instance.GetColumn12)));
    }

    [Serializable]
    private sealed partial class GetterCache
    {
        /// <summary>
        /// These fields stay null until the first PopulateCellValueProviderMap call fills them, and
        /// each holds the delegate for one column getter on Instance.
        /// </summary>
        public static Func<VHelper.RBCVehDetector, object> Getter01;
        public static Func<VHelper.RBCVehDetector, object> Getter02;
        public static Func<VHelper.RBCVehDetector, object> Getter03;
        public static Func<VHelper.RBCVehDetector, object> Getter04;
        public static Func<VHelper.RBCVehDetector, object> Getter05;
        public static Func<VHelper.RBCVehDetector, object> Getter06;
        public static Func<VHelper.RBCVehDetector, object> Getter07;
        public static Func<VHelper.RBCVehDetector, object> Getter08;
        public static Func<VHelper.RBCVehDetector, object> Getter09;
        public static Func<VHelper.RBCVehDetector, object> Getter10;
        public static Func<VHelper.RBCVehDetector, object> Getter11;
        public static Func<VHelper.RBCVehDetector, object> Getter12;
        /// <summary>
        /// This single object is the shared target of all twelve getter delegates.
        /// </summary>
        public static readonly GetterCache Instance = new GetterCache();
    }
}
