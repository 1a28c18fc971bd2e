using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.TextFormatting;
using VHelper;

public static partial class FolderPicker
{
    #region usable methods
    [DllImport("shell32.dll", EntryPoint = "SHCreateItemFromParsingName", CharSet = CharSet.Unicode)]
    private static extern int SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string path, IntPtr bindCtx, ref Guid riid, out IShellItem ppv);

    public static string ShowFolderDialog(Window owner, string title, string initialFolder)
    {
        // Der native Folder-Picker (IFileOpenDialog)
        IFileDialog dialog = (IFileDialog)new FileOpenDialog();
        int hr;
        try
        {
            // Noch vor Show() Options, Titel und Anfangsordner setzen.
            dialog.GetOptions(out uint options);
            dialog.SetOptions(options
                | FOS_PICKFOLDERS     // nur Ordner auswählbar
                | FOS_FORCEFILESYSTEM // nur Dateisystem-Objekte
                | FOS_PATHMUSTEXIST); // Pfad muss existieren

            if (!string.IsNullOrEmpty(title))
            {
                dialog.SetTitle(title);
            }

            if (!string.IsNullOrEmpty(initialFolder) && Directory.Exists(initialFolder))
            {
                Guid iid = typeof(IShellItem).GUID;
                hr = SHCreateItemFromParsingName(initialFolder, IntPtr.Zero, ref iid, out IShellItem folder);
                if (hr == S_OK)
                {
                    dialog.SetFolder(folder);
                    Marshal.ReleaseComObject(folder);
                }
                // S_OK == erfolgreich
            }

            IntPtr ownerHandle = (owner == null) ? IntPtr.Zero : new WindowInteropHelper(owner).Handle;
            hr = dialog.Show(ownerHandle);       // öffnet den nativen Dialog
            if (hr == ERROR_CANCELLED)           // User hat abgebrochen
                return null;                     // -> einfach kein Ordner gewählt
            Marshal.ThrowExceptionForHR(hr);     // andere Fehler: + Ausnahme werfen

            dialog.GetResult(out IShellItem item);
            try
            {
                item.GetDisplayName(SIGDN_FILESYSPATH, out IntPtr pFolderPath);
                try
                {
                    return Marshal.PtrToStringUni(pFolderPath);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pFolderPath);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(item);
            }
        }
        finally
        {
            Marshal.ReleaseComObject(dialog);
        }
    }
    #endregion usable methods

    #region Folder / IFileOpenDialog COM-Props
    const uint FOS_PICKFOLDERS = 0x00000020;
    const uint FOS_PATHMUSTEXIST = 0x00000800;
    const uint FOS_FORCEFILESYSTEM = 0x00000040;
    private const int S_OK = 0x00000000;
    private const int ERROR_CANCELLED = unchecked((int)0x800704C7);
    #endregion

    #region 1. providerRelevants

    /// <summary>
    /// SIGDN_FILESYSPATH.
    /// returns FileSystem path
    /// </summary>
    private const uint SIGDN_FILESYSPATH = 0x80058000;

    /// <summary>
    /// the Microsoft Common Item Dialog interfaces and types commonly used when programming.
    /// This Dialog engages all three<br/>
    /// FileDialogCustomize: can be used to add customized fields and controls to the dialog
    /// FileDialog: common features supported in FileOpenDialog and FileSaveDialog
    /// FileOpenDialog or FileSaveDialog: can be used to select files on filesystem
    /// </summary>
    /// <remarks>
    /// source: 
    /// https://learn.microsoft.com/en-us/windows/win32/shell/common-file-dialog#special-considerations-for-filepath-and-filepaths
    /// </remarks>
    [ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFileDialog
    {
        [PreserveSig] int Show(IntPtr parent);
        void SetFileTypes();
        void SetFileTypeIndex();
        void GetFileTypeIndex();
        void Advise();
        void Unadvise();
        void SetOptions(uint fos);
        void GetOptions(out uint fos);
        void SetDefaultFolder();
        void SetFolder(IShellItem psi);
        void GetFolder(); void GetCurrentSelection(); void SetFileName(); void GetFileName();
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
        void SetOkButtonLabel(); void SetFileNameLabel();
        void GetResult(out IShellItem ppsi);
    }

    [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItem
    {
        void BindToHandler();
        void GetParent();
        // SIGDN_FILESYSPATH
        void GetDisplayName(uint sigdnName, out IntPtr ppszName);
    }

    #endregion 1. providerRelevants
}

public sealed class IntArrayBuffer : ComponentBase
{
    private int[] _InnerIndices;

    #region Constructor
    public IntArrayBuffer()
    {
        this._InnerIndices = new int[16];
    }
    #endregion Constructor

    #region Methods
    internal void SetValues(int[] value)
    {
        this._InnerIndices = value;
    }

    public int[] GetValues()
    {
        return this._InnerIndices;
    }

    internal override void Initialize()
    {
        Array.Clear(this._InnerIndices, 0, this._InnerIndices.Length);
    }
    #endregion Methods
}

/// <summary> Holds a network and the link ids to process </summary>
internal sealed class NetworkContext
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private VISSIMNetwork _Touched;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<long> _TouchingAt;

    internal VISSIMNetwork GetNetwork()
    {
        return this._Touched;
    }

    internal void SetNetwork(VISSIMNetwork value)
    {
        this._Touched = value;
    }

    internal List<long> GetLinkIds()
    {
        return this._TouchingAt;
    }

    internal void SetLinkIds(List<long> value)
    {
        this._TouchingAt = value;
    }
}

/// <summary>
/// Utility class for routing type string normalization and determination
/// </summary>
internal static class VehicleClassRules
{
    /// <summary>
    /// Normalizes an input string to a canonical routing type constant
    /// </summary>
    /// <param name="input">Input string (e.g., "static", " Partial ")</param>
    /// <returns>"STATIC", "PARTIAL", "PARKING", "NONE", or null if unrecognized</returns>
    internal static string NormalizeClass(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        string trimmed = input.Trim().ToUpperInvariant();

        // Direct matches
        if (trimmed == "STATIC" || trimmed == "PARTIAL" || trimmed == "PARKING" || trimmed == "NONE")
        {
            return trimmed;
        }

        return null;
    }

    /// <summary>
    /// Determines if two routing types belong to the same group
    /// </summary>
    /// <param name="type1">First routing type</param>
    /// <param name="type2">Second routing type</param>
    /// <returns>True if both are Static/Partial or both are not</returns>
    internal static bool AreSameGroup(string type1, string type2)
    {
        type1 = NormalizeClass(type1);
        type2 = NormalizeClass(type2);

        if (type1 == null || type2 == null)
        {
            return false;
        }

        return (IsStaticOrPartial(type1) && IsStaticOrPartial(type2)) ||
               (!IsStaticOrPartial(type1) && !IsStaticOrPartial(type2));
    }

    /// <summary>
    /// Checks if two routing types form a connected pair (Static/Partial or Parking/None)
    /// </summary>
    /// <param name="type1">First routing type</param>
    /// <param name="type2">Second routing type</param>
    /// <returns>True if connected</returns>
    internal static bool IsPriorityPair(string type1, string type2)
    {
        type1 = NormalizeClass(type1);
        type2 = NormalizeClass(type2);

        return (type1 == "STATIC" && type2 == "PARTIAL") ||
               (type1 == "PARTIAL" && type2 == "STATIC") ||
               (type1 == "PARKING" && type2 == "NONE") ||
               (type1 == "NONE" && type2 == "PARKING");
    }

    /// <summary>
    /// Gets the order value of a routing type for comparison
    /// </summary>
    internal static int GetClassRank(string routingType)
    {
        string normalized = NormalizeClass(routingType);
        switch (normalized)
        {
            case "STATIC": return 0;
            case "PARKING": return 1;
            case "PARTIAL": return 2;
            case "NONE": return 3;
            default: return 4;
        }
    }

    private static bool IsStaticOrPartial(string routingType)
    {
        return routingType == "STATIC" || routingType == "PARTIAL";
    }
}
