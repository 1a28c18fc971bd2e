/*
 * Modal dialog offering two choices plus a cancel button, with the wording chosen by the
 * alternative flag. The Yes and No buttons store their result and close the dialog. Anything else
 * leaves the result at Cancel. Callers read GetResult after ShowDialog returns.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

internal sealed class ResultDialog : Window
{
	internal ResultDialog(Window owner, bool alternative = false)
	{
		base.Owner = owner;
		base.Title = RuntimeGuard.Lookup(1924198388);
		base.Width = 480.0;
		base.SizeToContent = SizeToContent.Height;
		base.ResizeMode = ResizeMode.NoResize;
		base.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		base.ShowInTaskbar = false;
		StackPanel stackPanel = new StackPanel
		{
			Margin = new Thickness(18.0)
		};
		stackPanel.Children.Add(new TextBlock
		{
			Text = RuntimeGuard.Lookup(1924198379) + (alternative ? RuntimeGuard.Lookup(1924198168) : RuntimeGuard.Lookup(1924198186)) + RuntimeGuard.Lookup(1924198269),
			TextWrapping = TextWrapping.Wrap
		});
		StackPanel buttonPanel = new StackPanel
		{
			Orientation = System.Windows.Controls.Orientation.Horizontal,
			HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
			Margin = new Thickness(0.0, 18.0, 0.0, 0.0)
		};
		string text = alternative ? RuntimeGuard.Lookup(1924198217) : RuntimeGuard.Lookup(1924610118);
		buttonPanel.Children.Add(this.CreateResultButton(RuntimeGuard.Lookup(1924198578) + text, MessageBoxResult.Yes));
		buttonPanel.Children.Add(this.CreateResultButton(RuntimeGuard.Lookup(1924198562) + text, MessageBoxResult.No));
		// This button is both IsCancel and IsDefault, so Enter and Escape both close the dialog
		// without choosing and the result stays Cancel.
		buttonPanel.Children.Add(new Button
		{
			Content = RuntimeGuard.Lookup(1924641570),
			IsCancel = true,
			IsDefault = true,
			Padding = new Thickness(8.0, 4.0, 8.0, 4.0),
			Margin = new Thickness(4.0, 0.0, 0.0, 0.0)
		});
		stackPanel.Children.Add(buttonPanel);
		base.Content = stackPanel;
	}

	internal MessageBoxResult GetResult()
	{
		return this.result;
	}

	private void SetResult(MessageBoxResult value)
	{
		this.result = value;
	}

	private Button CreateResultButton(string caption, MessageBoxResult buttonResult)
	{
		Button button = new Button
		{
			Content = caption,
			Padding = new Thickness(8.0, 4.0, 8.0, 4.0),
			Margin = new Thickness(4.0, 0.0, 0.0, 0.0)
		};
		// The result is stored before DialogResult is set, because setting DialogResult closes the
		// window. WPF throws if DialogResult is set on a window that was not opened with
		// ShowDialog.
		button.Click += delegate(object _, RoutedEventArgs __)
		{
			this.SetResult(buttonResult);
			this.DialogResult = true;
		};
		return button;
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private MessageBoxResult result = MessageBoxResult.Cancel;
}
