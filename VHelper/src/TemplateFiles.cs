/*
 * Lists .inpx network templates from a folder by reading only each file's root version, checks one
 * fully before copying it to a new path, and shows a native folder picker through shell COM
 * interfaces. It also holds small data types used elsewhere in the program. A template that loads
 * can still fail Validate, because Validate reads the whole file, and ExportTemplate always
 * validates first. AppState is process-wide static state, and Segment derives clipped sub-segments
 * from a link range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using VHelper;

public sealed class TemplateReference
{
    private readonly string name;
    private readonly bool isEnabled;
    private readonly IReadOnlyList<long> ids;

    public string Code { get; }
    public string Source { get; }

    internal TemplateReference(string code, string name, string source, bool isEnabled, IEnumerable<long> ids = null)
    {
        Code = code;
        this.name = name;
        Source = source;
        this.isEnabled = isEnabled;
        // ToList copies the ids, so later changes to the caller's sequence don't show through.
        // Null gives an empty list, so GetIds never returns null.
        this.ids = (ids ?? Enumerable.Empty<long>()).ToList().AsReadOnly();
    }

    public string GetName()
    {
        return name;
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    public IReadOnlyList<long> GetIds()
    {
        return ids;
    }
}

internal static class TemplateFiles
{
    internal static string DefaultTemplatePath()
    {
        return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VissimNetworks");
    }

    /// <summary>
    /// A missing folder gives an empty list rather than an exception. Subfolders are not searched.
    /// Files that TryCreateTemplate rejects are dropped, and the rest are ordered highest version
    /// first.
    /// </summary>
    internal static List<VissimNetworkTemplate> LoadTemplates(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            return new List<VissimNetworkTemplate>();
        }

        return Directory.EnumerateFiles(directoryPath, "*.inpx")
            .Select(path => TryCreateTemplate(path))
            .Where(template => template != null)
            .OrderByDescending(template => template.Version)
            .ToList();
    }

    /// <summary>
    /// Every failure comes out as IOException: a null template, a missing file, a root other than
    /// network, a version whose leading digits differ from template.Version, or XML that fails
    /// anywhere in the file.
    /// </summary>
    internal static void Validate(VissimNetworkTemplate template)
    {
        if (template == null)
        {
            throw new IOException("Table network is not registered.");
        }

        if (!File.Exists(template.FilePath))
        {
            throw new IOException("Table network is not found: " + template.FilePath);
        }

        try
        {
            string inpxPath = template.FilePath;
            XmlReaderSettings settings = new XmlReaderSettings();
            // A DTD makes the reader throw XmlException, which the catch below turns into
            // IOException. With no resolver, nothing outside the file is loaded.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create(inpxPath, settings))
            {
                if (xmlReader.MoveToContent() != XmlNodeType.Element || xmlReader.Name != "network")
                {
                    throw new IOException("Invalid INPX root format: " + template.FilePath);
                }

                // Only the leading digits count, so "11.00-07" gives 11. A missing attribute, or
                // one that starts with a non-digit, fails the match.
                Match match = Regex.Match(xmlReader.GetAttribute("version") ?? string.Empty, @"^(\d+)", RegexOptions.CultureInvariant);
                // NumberStyles.None allows digits only. A digit run too long for int fails
                // TryParse and is reported as a version mismatch.
                if (!match.Success || !int.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int parsedTemplateVersion) || parsedTemplateVersion != template.Version)
                {
                    throw new IOException("Registered INPX version " + System.IO.Path.GetFileName(template.FilePath) + " => " + template.DisplayName + "; version must equal the registered version.");
                }

                // Reading to the end makes malformed XML after the root raise XmlException.
                // TryCreateTemplate does not read this far, so only Validate catches such a file.
                while (xmlReader.Read())
                {
                }
            }
        }
        catch (XmlException exception)
        {
            // Only XmlException is wrapped here; the IOExceptions thrown above for the root and
            // the version pass out unchanged.
            throw new IOException("Could not parse INPX XML: " + template.FilePath, exception);
        }
    }

    internal static void ExportTemplate(VissimNetworkTemplate source, string destinationInpxPath)
    {
        // The source is checked before the destination, so source errors are reported first.
        Validate(source);
        if (!string.Equals(System.IO.Path.GetExtension(destinationInpxPath), ".inpx", StringComparison.OrdinalIgnoreCase))
        {
            throw new IOException("Please choose an .inpx destination file: " + destinationInpxPath);
        }

        if (File.Exists(destinationInpxPath))
        {
            throw new IOException(System.IO.Path.GetFileName(destinationInpxPath) + " already exists in " + System.IO.Path.GetDirectoryName(destinationInpxPath) + ".");
        }

        // GetFullPath comes first so that a bare relative file name still has a parent directory.
        // An existing directory is left as it is.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(destinationInpxPath)));
        // With overwrite set to false, the copy throws if the file appeared after the existence
        // check above.
        File.Copy(source.FilePath, destinationInpxPath, overwrite: false);
    }

    /// <summary>
    /// Reads only the root element and passes the version as an int. Any
    /// exception, including an unreadable file, yields null, so one bad file doesn't stop the
    /// listing.
    /// </summary>
    private static VissimNetworkTemplate TryCreateTemplate(string filePath)
    {
        try
        {
            string inpxPath = filePath;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader xmlReader = XmlReader.Create(inpxPath, settings))
            {
                if (xmlReader.MoveToContent() != XmlNodeType.Element || xmlReader.Name != "network")
                {
                    return null;
                }

                Match match = Regex.Match(xmlReader.GetAttribute("version") ?? string.Empty, @"^(\d+)", RegexOptions.CultureInvariant);
                if (!match.Success || !int.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int version))
                {
                    return null;
                }

                return new VissimNetworkTemplate(version, filePath);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }
}

public static partial class FolderPicker
{
    /// <summary>
    /// Turns a path into a shell item for SetFolder. A return of zero is the only value treated as
    /// success.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHCreateItemFromParsingName", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, ref Guid riid, out IFolderItem ppv);

    /// <summary>
    /// Returns the chosen folder's path, or null for the one HRESULT checked below; any other
    /// failure code is thrown. The dialog, the folder item and the result are each released in a
    /// finally, and the name buffer is freed after its text is copied.
    /// </summary>
    public static string ShowFolderPicker(Window owner, string title, string defaultFolder)
    {
        IFileDialog dialog = (IFileDialog)new FileSaveDialogComObject();
        try
        {
            uint options;
            // The flags are OR'd into the current options, so the dialog's own default options are
            // kept.
            dialog.GetOptions(out options);
            dialog.SetOptions(options | 0x20u | 0x40u | 0x800u);
            if (!string.IsNullOrEmpty(title))
            {
                dialog.SetTitle(title);
            }

            // The default folder is applied only when it exists and a shell item could be made
            // from it; otherwise the dialog keeps its own start folder.
            if (!string.IsNullOrEmpty(defaultFolder) && Directory.Exists(defaultFolder))
            {
                Guid shellItemGuid = typeof(IFolderItem).GUID;
                IFolderItem folder;
                if (SHCreateItemFromParsingName(defaultFolder, IntPtr.Zero, ref shellItemGuid, out folder) == 0)
                {
                    dialog.SetFolder(folder);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }

            IntPtr hwnd = owner == null ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(owner).Handle;
            // Show is PreserveSig, so its HRESULT is returned rather than thrown. This lets one
            // code be checked before the others are thrown.
            int hr = dialog.Show(hwnd);
            if (hr == unchecked((int)0x800704C7))
            {
                return null;
            }

            System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
            IFolderItem result;
            dialog.GetResult(out result);
            try
            {
                IntPtr namePtr;
                result.GetDisplayName(0x80058000u, out namePtr);
                try
                {
                    return System.Runtime.InteropServices.Marshal.PtrToStringUni(namePtr);
                }
                finally
                {
                    // The text has already been copied to a managed string, so freeing the buffer
                    // here does not affect the returned value.
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(namePtr);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(result);
            }
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.ReleaseComObject(dialog);
        }
    }

    /// <summary>
    /// COM calls go by slot position, so the declaration order must match the native interface. The
    /// parameterless members before GetDisplayName keep it on its slot and must not be removed or
    /// reordered.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFolderItem
    {
        void BindToHandler();
        void GetParent();
        void GetDisplayName(uint sigdnName, out IntPtr name);
    }

    /// <summary>
    /// The shell's common item dialog object. Its open variant is the one that accepts the
    /// pick-folders option set below.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
    private class FileSaveDialogComObject
    {
    }

    /// <summary>
    /// The same slot rule applies here. Show, SetOptions, GetOptions, SetFolder, SetTitle and
    /// GetResult work only while every member before them stays declared in this order.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFileDialog
    {
        [System.Runtime.InteropServices.PreserveSig]
        int Show(IntPtr parent);
        void SetFileTypes();
        void SetFileTypeIndex();
        void GetFileTypeIndex();
        void Advise();
        void Unadvise();
        void SetOptions(uint options);
        void GetOptions(out uint options);
        void SetDefaultFolder();
        void SetFolder(IFolderItem folder);
        void GetFolder();
        void GetCurrentSelection();
        void SetFileName();
        void GetFileName();
        void SetTitle([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string title);
        void SetOkButtonLabel();
        void SetFileNameLabel();
        void GetResult(out IFolderItem item);
    }
}

internal sealed class ColoredObjectLabel
{
    public ColoredObjectLabel(string displayName, string category, Color? objectColor, string objectColorLabel, string secondaryColorLabel, Color? secondaryColor, string tooltip)
    {
        DisplayName = displayName;
        Category = category;
        ObjectColorLabel = objectColorLabel;
        SecondaryColorLabel = secondaryColorLabel;
        Tooltip = tooltip;
        ObjectColorBrush = CreateBrush(objectColor);
        SecondaryColorBrush = CreateBrush(secondaryColor);
        // A null colour collapses its swatch instead of showing an empty transparent box.
        ObjectColorSwatchVisibility = objectColor.HasValue ? Visibility.Visible : Visibility.Collapsed;
        SecondarySwatchVisibility = secondaryColor.HasValue ? Visibility.Visible : Visibility.Collapsed;
    }

    public string DisplayName { get; private set; }
    public string Category { get; private set; }
    public Brush ObjectColorBrush { get; private set; }
    public Visibility ObjectColorSwatchVisibility { get; private set; }
    public string ObjectColorLabel { get; private set; }
    public string SecondaryColorLabel { get; private set; }
    public Brush SecondaryColorBrush { get; private set; }
    public Visibility SecondarySwatchVisibility { get; private set; }
    public string Tooltip { get; private set; }

    /// <summary>
    /// Null gives the shared transparent brush. A real colour gets a new brush that is frozen, so
    /// it cannot change and can be used from threads other than the one that created it.
    /// </summary>
    private static Brush CreateBrush(Color? color)
    {
        if (!color.HasValue)
        {
            return Brushes.Transparent;
        }

        SolidColorBrush brush = new SolidColorBrush(color.Value);
        brush.Freeze();
        return brush;
    }
}

/// <summary>
/// Only SetTick raises the changed event; count, provider and the public flags change without any
/// notice.
/// </summary>
public static class AppState
{
    private static long tick;
    private static EventHandler changed;
    private static DiagramDataSource provider;
    private static int count = 0;
    public static bool DebugMode = false;
    public static bool Verbose = false;
    private static readonly ObservableItemList defaults = new ObservableItemList();

    /// <summary>
    /// Adds a handler without a lock. The combined delegate replaces the field only if the field
    /// still holds the value it was built from; otherwise the loop retries with the newer value, so
    /// concurrent adds are not lost.
    /// </summary>
    internal static void AddChangedHandler(EventHandler handler)
    {
        EventHandler observed = changed;
        EventHandler expected;
        do
        {
            expected = observed;
            EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
            observed = Interlocked.CompareExchange(ref changed, combined, expected);
        }
        while (observed != expected);
    }

    /// <summary>
    /// Uses the same loop as AddChangedHandler. Removing a handler that isn't subscribed leaves the
    /// list unchanged.
    /// </summary>
    internal static void RemoveChangedHandler(EventHandler handler)
    {
        EventHandler observed = changed;
        EventHandler expected;
        do
        {
            expected = observed;
            EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
            observed = Interlocked.CompareExchange(ref changed, remaining, expected);
        }
        while (observed != expected);
    }

    public static long GetTick()
    {
        return tick;
    }

    /// <summary>
    /// Notifies only on a real change, so setting the same tick twice raises one event. The sender
    /// is null because the state is static.
    /// </summary>
    public static void SetTick(long value)
    {
        if (tick == value)
        {
            return;
        }

        tick = value;
        changed?.Invoke(null, EventArgs.Empty);
    }

    public static int GetCount()
    {
        return count;
    }

    public static void SetCount(int value)
    {
        count = value;
    }

    public static DiagramDataSource GetProvider()
    {
        return provider;
    }

    public static void SetProvider(DiagramDataSource value)
    {
        provider = value;
    }

    public static ObservableItemList GetDefaults()
    {
        return defaults;
    }
}

/// <summary>
/// Holds a link's position range and a clip range. Split derives a part whose positions are counted
/// back from end.
/// </summary>
internal sealed class Segment
{
    private LinkModel item;
    private double start;
    private double end;
    private double clipStart;
    private double clipEnd;

    internal LinkModel GetItem()
    {
        return item;
    }

    internal void SetItem(LinkModel value)
    {
        item = value;
    }

    internal double GetStart()
    {
        return start;
    }

    internal void SetStart(double value)
    {
        start = value;
    }

    internal double GetEnd()
    {
        return end;
    }

    internal void SetEnd(double value)
    {
        end = value;
    }

    internal double GetClipStart()
    {
        return clipStart;
    }

    internal void SetClipStart(double value)
    {
        clipStart = value;
    }

    internal double GetClipEnd()
    {
        return clipEnd;
    }

    internal void SetClipEnd(double value)
    {
        clipEnd = value;
    }

    /// <summary>
    /// Clamped at zero, so a clip range that ends before it starts counts as empty.
    /// </summary>
    internal double GetClippedDuration()
    {
        return Math.Max(0.0, GetClipEnd() - GetClipStart());
    }

    internal string Describe()
    {
        // A missing link prints as Link 0. Invariant culture keeps the decimal point the same
        // whatever the user's locale.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Link {0} [{1} - {2}]", GetItem()?.ID ?? 0L, GetStart(), GetEnd());
    }

    /// <summary>
    /// Intersects [from, to] with the clip range and returns null when the overlap is 1e-06 or
    /// less. The new positions are counted back from end by the clip offsets. With end 100 and clip
    /// 10..60, Split(20, 50) gives clip 20..50, start 100 - (50 - 10) = 60 and end 100 - (20 - 10)
    /// = 90. Split(70, 80) gives lower 70 above upper 60, so it returns null.
    /// </summary>
    internal Segment Split(double from, double to)
    {
        double lower = Math.Max(GetClipStart(), from);
        double upper = Math.Min(GetClipEnd(), to);
        if (upper - lower <= 1e-06)
        {
            return null;
        }

        Segment part = new Segment();
        part.SetItem(GetItem());
        part.SetStart(GetEnd() - (upper - GetClipStart()));
        part.SetEnd(GetEnd() - (lower - GetClipStart()));
        part.SetClipStart(lower);
        part.SetClipEnd(upper);
        return part;
    }
}
