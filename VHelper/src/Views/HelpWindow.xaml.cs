/*
 * Sets up a help window whose tab contents are rendered from markdown when it is built; the
 * assistants tab also gets flag states read from the assembly's directory. The first tab shown
 * comes from the constructor argument or, failing that, a value kept through RegistryStore, and
 * the choice is saved at once and again on every tab change. Escape closes the window, and a
 * button on the shortcuts tab opens a modal StatusWindow owned by it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class HelpWindow : Window
    {
        public HelpWindow() : this(null) { }

        public HelpWindow(HelpTab? onboardingTopic)
        {
            InitializeComponent();
            whatsNewScroll.Content = MarkdownViewer.RenderMarkdown(RuntimeGuard.Lookup(1924476929), null);
            gettingStartedScroll.Content = MarkdownViewer.RenderMarkdown(RuntimeGuard.Lookup(1924477043), null);
            var assistantLinks = MarkdownViewer.GetFlagStates(MarkdownViewer.GetAssemblyDirectory());
            aiAssistantsScroll.Content = MarkdownViewer.RenderMarkdown(RuntimeGuard.Lookup(1924477035), assistantLinks);
            HelpTab savedTopic;
            // The stored value is used only when no topic is passed and it parses as a HelpTab;
            // otherwise a null topic selects What's New.
            if (!onboardingTopic.HasValue &&
                Enum.TryParse(RegistryStore.ReadValue(RuntimeGuard.Lookup(1924476993)), out savedTopic))
            {
                onboardingTopic = savedTopic;
            }
            tabControl.SelectedItem = onboardingTopic == HelpTab.GettingStarted
                ? tabGettingStarted
                : onboardingTopic == HelpTab.Shortcuts
                    ? tabShortcuts
                    : onboardingTopic == HelpTab.AiAssistants
                        ? tabAiAssistants
                        : tabWhatsNew;
            // The first tab is saved before the handler is attached, so the stored value matches
            // the tab shown even if the user never switches.
            SaveSelectedTab();
            tabControl.SelectionChanged += TabControl_SelectionChanged;
            // The height is capped to the screen's work area, and Height and MinHeight are clamped
            // to match.
            MaxHeight = SystemParameters.WorkArea.Height;
            Height = Math.Min(Height, MaxHeight);
            MinHeight = Math.Min(MinHeight, MaxHeight);
            PreviewKeyDown += Window_PreviewKeyDown;
        }

        private void SaveSelectedTab()
        {
            var selectedTopic = tabControl.SelectedItem == tabGettingStarted
                ? HelpTab.GettingStarted
                : tabControl.SelectedItem == tabShortcuts
                    ? HelpTab.Shortcuts
                    : tabControl.SelectedItem == tabAiAssistants
                        ? HelpTab.AiAssistants
                        : HelpTab.WhatsNew;
            RegistryStore.WriteValue(RuntimeGuard.Lookup(1924476993), selectedTopic.ToString());
            // Choosing What's New also records the current version through RegistryStore.
            if (selectedTopic == HelpTab.WhatsNew)
                RegistryStore.SaveCurrentVersion();
        }

        private void StatusButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new StatusWindow { Owner = this };
            dialog.ShowDialog();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape) Close();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors, so only events raised by the tab
            // control itself are saved.
            if (ReferenceEquals(e.Source, tabControl)) SaveSelectedTab();
        }
    }
}
