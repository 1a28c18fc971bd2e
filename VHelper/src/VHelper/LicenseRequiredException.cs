/*
 * Thrown by the licence check's throwing form (AppInfo2.Verify) when no licence is held. The
 * command line maps it to exit 3 and the MCP tools to their licence error.
 */
namespace VHelper {
    /// <summary>
    /// Carries the licence kind that was needed, which a catcher reads with GetLicense. The
    /// constructor is internal, so only this assembly can create it.
    /// </summary>
    public sealed class LicenseRequiredException : System.Exception {
        private readonly AppInfo2.LicenseKind requiredLicense;
        internal LicenseRequiredException(AppInfo2.LicenseKind requiredProduct, string message) : base(message) {
            requiredLicense = requiredProduct;
        }
        internal AppInfo2.LicenseKind GetLicense() {
            return requiredLicense;
        }
    }
}
