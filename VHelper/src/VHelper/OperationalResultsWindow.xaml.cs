/*
 * An exception carrying a DemandConfig.am value, stored at construction and returned by
 * GetLicense.
 */
using System;
using System.Diagnostics;
using System.Dynamic;
using System.Linq; using System.Text;

namespace VHelper {
  public sealed class LicenseRequiredException : System.Exception {
    /// <summary>
    /// Hidden from debugger variable views.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly DemandConfig.am _module;

    internal LicenseRequiredException(DemandConfig.am module, string message)
      : base(message) {
      _module = module;
    }

    internal DemandConfig.am GetLicense() { return this._module; }
  }
}
