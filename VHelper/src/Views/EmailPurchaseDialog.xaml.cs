/*
 * Shows the current licence state and submits a licence request built from a name, this machine's
 * ID and a key. The constructor starts the licence check on a worker thread and keeps its task.
 * LoadStatus awaits that task to fill the status text, and SubmitAsync awaits the same task before
 * reading the form. Window_Closed sets a flag that both async paths check after each await, so no
 * controls are touched once the window has closed. A successful request saves the name and expiry
 * through AppSettings, tells open command windows to refresh, and closes the dialog with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Views
{
    /// <summary>
    /// Interaction logic for EmailPurchaseDialog.xaml
    /// </summary>
    public sealed partial class StatusWindow : System.Windows.Window
    {
        /// <summary>
        /// Started once and shared by LoadStatus and SubmitAsync; awaiting a finished task again
        /// returns the same result or rethrows the same exception.
        /// </summary>
        private readonly Task<AppInfo2.LicenseKind> licenseTask;
        /// <summary>
        /// Written only by Window_Closed and read after awaits that resume on the UI thread, so all
        /// access stays on one thread.
        /// </summary>
        private bool isClosed = false;  // Track if window is closing

        public StatusWindow()
        {
            InitializeComponent();
            // Only the copy button uses this box; SubmitAsync reads hostName directly, so edits to
            // the box are never sent.
            MachineIdTextBox.Text = AppInfo2.hostName;

            // Add event handler for when the window is loaded
            Loaded += Window_Loaded;

            // Add event handler for when window is closed
            Closed += Window_Closed;

            StatusTextBlock.Text = LocalizedStrings.GetString(1924376396);
            // The check runs off the UI thread so the window can show before it finishes.
            licenseTask = Task.Run(() => AppInfo2.CheckLicense());
            // LoadStatus is async void and returns at its first await, so the constructor does not
            // wait for the check.
            LoadStatus();
            Title = LocalizedStrings.GetString(1924376727) + AppInfo2.assemblyVersion.ToString(3);
        }


        /// <summary>
        /// Checks license status and updates the status display accordingly
        /// </summary>
        private async void LoadStatus()
        {
            AppInfo2.LicenseKind status;
            try
            {
                // Wait for task to complete
                status = await licenseTask;
            }
            catch (Exception ex)
            {
                // A failed check is logged by exception type only, and the placeholder status is
                // cleared.
                AppUtilities.Log.Warn(LocalizedStrings.GetString(1924376503) + ex.GetType().Name);

                // Window was closed during task? Don't attempt any further GUI activity
                if (!isClosed)
                {
                    StatusTextBlock.Text = string.Empty;
                }
                return;
            }

            // Check if window has been closed, prevent further updates
            if (isClosed)
                return;

            if (status == AppInfo2.LicenseKind.Trial)
            {
                // The trial text embeds the saved accessToken, which SubmitAsync fills with the
                // expiry string.
                StatusTextBlock.Text = LocalizedStrings.GetString(1924376455) + AppSettings.LoadCurrent().accessToken + LocalizedStrings.GetString(1924376554);
                return;
            }

            if (status != AppInfo2.LicenseKind.Active)
            {
                // Expired gets its own message; every other non-Active kind shares the second one.
                StatusTextBlock.Text = status == AppInfo2.LicenseKind.Expired ? LocalizedStrings.GetString(1924376379) : LocalizedStrings.GetString(1924376525);
                return;
            }

            StatusTextBlock.Text = LocalizedStrings.GetString(1924376349) + Environment.NewLine +
                LocalizedStrings.GetString(1924376328) + AppInfo2.GetLicenseDetails();

            // DetailsTextBox is filled only when the licence is Active.
            DetailsTextBox.Text = LocalizedStrings.GetString(1924376441);
        }

        private void CopyAddress_Click(object sender, RoutedEventArgs args)
        {
            CopyToClipboard(LocalizedStrings.GetString(1924376719));
        }

        private void CopyMachineId_Click(object sender, RoutedEventArgs args)
        {
            CopyToClipboard(MachineIdTextBox.Text);
        }

        private void CopyToClipboard(string text)
        {
            // A failed clipboard write shows an info box instead of throwing.
            bool failed = !ClipboardHelper.TrySetClipboardText(text);
            if (failed)
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924403461));
            }
        }

        /// <summary>
        /// Submits the license request
        /// </summary>
        private async void ActionButton_Click(object sender, RoutedEventArgs args)
        {
            // Disabling the button blocks a second submit while one is running; the finally block
            // re-enables it on every path.
            ActionButton.IsEnabled = false;
            try
            {
                await SubmitAsync();
            }
            catch (Exception ex)
            {
                // Log the exception but don't show the dialog if the window is already closed
                if (!isClosed)
                {
                    // Exceptions from SubmitAsync land here and are shown only while the window is
                    // still open; otherwise they are just logged.
                    ErrorDialog.ShowError(this, LocalizedStrings.GetString(1924376078), ex);
                }
                else
                {
                    AppUtilities.Log.Warn(LocalizedStrings.GetString(1924376171) + ex.GetType().Name);
                }
            }
            finally
            {
                ActionButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Asynchronous version of Apply Request
        /// </summary>
        private async Task SubmitAsync()
        {
            // Wait for the license check to finish
            try
            {
                // A failed check is ignored here because LoadStatus already logs it; the wait only
                // makes sure the check has finished before a request is sent.
                await licenseTask;
            }
            catch (Exception)
            {
            }

            if (isClosed)
                return;

            // Gather entries from the user interface
            string name = NameTextBox.Text.Trim();
            string key = KeyTextBox.Text.Trim();

            // User didn't enter their name?
            if (string.IsNullOrEmpty(name))
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924375142));
                return;
            }

            // User didn't enter the key?
            if (string.IsNullOrEmpty(key))
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924375459));
                return;
            }

            string machineId = AppInfo2.hostName;
            // Substring(0, 12) below needs at least 12 characters, so a shorter or empty ID stops
            // here before anything is sent.
            if (string.IsNullOrEmpty(machineId) || machineId.Length < 12)
            {
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924375547) + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924375325));
                return;
            }

            // VerifyRequest gets the full ID, but only its first 12 characters go to
            // RequestLicense; a 20-character ID sends just characters 0 to 11.
            string prefix = machineId.Substring(0, 12);

            // If the user's entries didn't verify, block submittal
            if (!AppInfo2.VerifyRequest(name, machineId, key, AppInfo2.serverUrl, AppInfo2.appKey))
            {
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924375418));
                return;
            }

            bool useFireBase = VHelper.Properties.Settings.Default.FireBaseServer;

            // RequestLicense runs on a worker thread, and the await resumes on the UI thread,
            // where isClosed is checked again.
            AppInfo2.CheckResult result = await Task.Run(() => AppInfo2.RequestLicense(name, prefix, key, useFireBase));


            // Check if window was closed during long-running operation
            if (isClosed)
                return;

            if (result == AppInfo2.CheckResult.ConnectionFailed)
            {
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924375693) + Environment.NewLine + Environment.NewLine + LocalizedStrings.GetString(1924375325));
                return;
            }

            bool alreadyLicensed = result == AppInfo2.CheckResult.AlreadyLicensed;
            // The expiry is looked up only for AlreadyLicensed; a null date becomes an empty
            // string, which later triggers the fallback text.
            string expiry = alreadyLicensed ? AppInfo2.GetExpiryDate()?.ToString() ?? string.Empty : string.Empty;

            // Saving the settings failed, abort
            if (AppSettings.Load(settings => { settings.linkUrl = name; settings.accessToken = expiry; }, true) == false)
            {
                // The name is stored in linkUrl, which Window_Loaded reads back to prefill the
                // name box, and the expiry in accessToken; if this fails, the dialog stays open.
                MessageDialogs.ShowError(this, LocalizedStrings.GetString(1924375771) + AppSettings.GetStoragePath() + LocalizedStrings.GetString(1924545334) +
                    Environment.NewLine + Environment.NewLine +
                    LocalizedStrings.GetString(1924375592));
                return;
            }

            if (alreadyLicensed)
            {
                MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924375657) +
                    (string.IsNullOrEmpty(expiry) ? LocalizedStrings.GetString(1924496560) : expiry) + LocalizedStrings.GetString(1924496553) +
                    AppInfo2.assemblyVersion.ToString(2) + LocalizedStrings.GetString(1924545334) +
                    Environment.NewLine + Environment.NewLine +
                    LocalizedStrings.GetString(1924375980));

                // The already-licensed path closes the dialog without refreshing command windows.
                DialogResult = true;
                return;
            }

            // Reached for every other result; NetworkServerLicensed also adds the server name to
            // the message.
            RefreshCommandWindows();

            string serverNote = result == AppInfo2.CheckResult.NetworkServerLicensed ?
                LocalizedStrings.GetString(1924375851) + AppInfo2.GetServerName() + LocalizedStrings.GetString(1924545334) +
                Environment.NewLine + Environment.NewLine :
                string.Empty;

            MessageDialogs.ShowInfo(this, LocalizedStrings.GetString(1924376300) +
                Environment.NewLine + LocalizedStrings.GetString(1924376256) + AppInfo2.GetLicenseDetails() + LocalizedStrings.GetString(1924545334) +
                Environment.NewLine + Environment.NewLine +
                serverNote +
                LocalizedStrings.GetString(1924376109)
                );

            DialogResult = true;
        }

        /// <summary>
        /// Notifies all open command windows of the new license state
        /// </summary>
        private static void RefreshCommandWindows()
        {
            // ToList takes a snapshot of the open windows, and only windows implementing
            // IPresenter (IFreewayCommands) are notified: its one member clears the restricted-mode labels.
            List<IPresenter> windows = Application.Current.Windows.OfType<IPresenter>().ToList();
            foreach (IPresenter window in windows)
            {
                window.ClearScale();
            }
        }
        /// <summary>
        /// Opens the link
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(args.Uri.AbsoluteUri);
            Process.Start(startInfo);
            // Marking the event handled stops it from routing further after the link has been
            // opened.
            args.Handled = true;
        }

        /// <summary>
        /// Autofill user information
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // Prefills the name saved by an earlier successful request; an empty saved value
            // leaves the box as it is.
            string savedName = AppSettings.LoadCurrent().linkUrl;
            bool hasName = !string.IsNullOrEmpty(savedName);
            if (hasName)
            {
                NameTextBox.Text = savedName;
            }
        }


        // Track window closing to stop async updates
        private void Window_Closed(object sender, EventArgs args)
        {
            // Any await that resumes after this point sees the flag and returns without touching
            // the window.
            isClosed = true;
        }
    }
}
