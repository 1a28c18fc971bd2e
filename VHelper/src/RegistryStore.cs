/*
 * Keeps a version string under one subkey of the current user's registry so a run can tell whether
 * the last saved version matches its own. IsUpdateAvailable compares the stored value with the
 * running assembly's major.minor, and SaveCurrentVersion writes that value back under the same
 * value name. Registry failures never reach the caller: a failed read gives null and a failed
 * write is logged.
 */
using System;
using Microsoft.Win32;

/// <summary>
/// Reads and writes values in the current user's registry key of the application.
/// </summary>
static class RegistryStore
{
    /// <summary>
    /// Retrieves a registry value from the current user's registry key.
    /// </summary>
    /// <param name="valueName">The name of the registry value to retrieve.</param>
    /// <returns>The string value of the registry key, or null if not found.</returns>
    internal static string ReadValue(string valueName)
    {
        try
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RuntimeGuard.Lookup(1924151876)))
            {
                // OpenSubKey gives null when the subkey is missing, and ?. then yields null; a
                // value stored as a non-string type also becomes null through as.
                return key?.GetValue(valueName) as string;
            }
        }
        catch (Exception)
        {
            // Any failure, such as denied access, is reported the same way as a missing value.
            return null;
        }
    }

    /// <summary>
    /// Sets a registry value in the current user's registry key.
    /// </summary>
    /// <param name="valueName">The name of the registry value to set.</param>
    /// <param name="value">The string value to set.</param>
    internal static void WriteValue(string valueName, string value)
    {
        try
        {
            // CreateSubKey opens the subkey or creates it if absent, so the first write on a fresh
            // profile still has a key to write to.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RuntimeGuard.Lookup(1924151876)))
            {
                if (key != null)
                {
                    // A null value is stored as an empty string because RegistryKey.SetValue
                    // rejects null.
                    key.SetValue(valueName, value ?? string.Empty);
                }
            }
        }
        catch (Exception ex)
        {
            // The value name is added to the message so the log shows which write failed.
            AppUtilities.Log.Error(ex, RuntimeGuard.Lookup(1924637866) + valueName);
        }
    }

    /// <summary>
    /// Gets the current version as major.minor.
    /// </summary>
    /// <returns>The current version as a string.</returns>
    internal static string GetCurrentVersion()
    {
        return AppInfo2.assemblyVersion.ToString(2);
    }

    /// <summary>
    /// Determines whether the stored version differs from the current version.
    /// </summary>
    /// <returns>True if the versions differ; otherwise, false.</returns>
    internal static bool IsUpdateAvailable()
    {
        // A missing value or failed read gives null, which never equals a version string, so the
        // result is true until a version has been saved.
        return ReadValue(RuntimeGuard.Lookup(1924152239)) != GetCurrentVersion();
    }

    /// <summary>
    /// Stores the current version for later reference.
    /// </summary>
    internal static void SaveCurrentVersion()
    {
        WriteValue(RuntimeGuard.Lookup(1924152239), GetCurrentVersion());
    }
}
