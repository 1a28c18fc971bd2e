/*
 * Shows this computer's machine code and licence status, and takes a link user and link key to
 * activate the program. The constructor fills the identifier box from AppInfo.MachineCode and
 * picks the status text from the licence check and whether a link key is already saved. SaveClick
 * stores the trimmed entries and then runs its checks in a fixed order. It closes the dialog only
 * when activation succeeds. The copy buttons and the hyperlink handler are independent helpers.
 */
namespace CorridorEditor
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using VHelper.Properties;

	/// <summary>
	/// Used for asking for the link to the licence server
	/// </summary>
	public sealed partial class ActivationWindow : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ActivationWindow()
        {
            this.InitializeComponent();
            this.identifierBox.Text = AppInfo.MachineCode;
            // When the licence check fails, the status text depends on whether a link key was
            // saved earlier. When it passes, the status adds the licence details and a notice is
            // shown.
            if (!AppInfo.CheckLicense(Settings.Default.FireBaseServer, AppInfo.Version, 1d, true, false, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty))
            {
                if (string.IsNullOrEmpty(Settings.Default.LinkK))
                    this.statusText.Text = StringTable.Lookup(114486990);
                else
                    this.statusText.Text = StringTable.Lookup(114486820);
            }
            else
            {
                this.statusText.Text = StringTable.Lookup(114486846) + Environment.NewLine + StringTable.Lookup(114486793) + AppInfo.LicenseDetails();
                this.noticeBox.Text = StringTable.Lookup(114486810);
            }
            this.Title = StringTable.Lookup(114486861) + AppInfo.Version.ToString(3);
        }

		/// <summary>
		/// Handling of copy of computer information text to clipboard
		/// </summary>
		private void CopyInfoClick(object sender, RoutedEventArgs e) => CopyToClipboard(StringTable.Lookup(114487205));

		/// <summary>
		/// Handling of copy of code to clipboard
		/// </summary>
		private void CopyCodeClick(object sender, RoutedEventArgs e) => CopyToClipboard(this.identifierBox.Text);

		/// <summary>
		/// Copy text to clipboard
		/// </summary>
		private void CopyToClipboard(string text)
        {
            // A message appears only when setting the clipboard text fails; success is silent.
            if (!ClipboardHelper.TrySetClipboardText(text))
                MessageBox.Show(this, StringTable.Lookup(114368394), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// If ok button pressed check link user, link key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The entries are trimmed and saved to settings before the empty checks, so an
                // empty user or key is still stored.
                Settings.Default.LinkU = this.linkUserBox.Text.Trim();
                Settings.Default.LinkK = this.linkKeyBox.Text.Trim();
                var machineCode = AppInfo.MachineCode;
                // Substring(0, 12) needs a machine code of at least 12 characters. A shorter code
                // throws ArgumentOutOfRangeException, which ends in the catch below with no
                // message shown.
                var codePrefix = machineCode.Substring(0, 12);
                Settings.Default.Save();

                if (string.IsNullOrEmpty(Settings.Default.LinkU.Trim()))
                {
                    MessageBox.Show(StringTable.Lookup(114487175), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (string.IsNullOrEmpty(Settings.Default.LinkK.Trim()))
                {
                    MessageBox.Show(StringTable.Lookup(114487285), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The checks run in order: user, key, connectivity, link, then activation. Each
                // failure shows its own message and returns, leaving the window open.
                if (!AppUtilities.RefreshConnectivity(false))
                {
                    MessageBox.Show(StringTable.Lookup(114487076), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // The link check gets only the 12-character prefix, while Activate below gets the
                // full machine code.
                if (!AppInfo.CheckLink(Settings.Default.FireBaseServer,
                                codePrefix,
                                 string.Empty, AppInfo.Version))
                {
                    MessageBox.Show(StringTable.Lookup(114487067), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }


                if (AppInfo.Activate(machineCode))
                {
                    MessageBox.Show(StringTable.Lookup(114483391), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Setting DialogResult closes the window and makes ShowDialog return true to
                    // the caller.
                    this.DialogResult = true;
                }
                else
                    MessageBox.Show(StringTable.Lookup(114483432), Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// External link was activated
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
{
// Starts a process for the link's absolute URI. Marking the event handled stops further routing of
// the navigation request.
Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
e.Handled = true;
}
}
}
