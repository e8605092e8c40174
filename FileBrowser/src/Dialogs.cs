using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace FileBrowser
{
	/// <summary>
	/// The source dialog: the account, its key and the storage. GetSource() is null when it is closed
	/// without a choice.
	/// </summary>
	public sealed class SourceDialog : Window
	{
		private readonly TextBox account = new TextBox();

		private readonly PasswordBox key = new PasswordBox();

		private readonly ComboBox storage = new ComboBox();

		private Source source;

		public SourceDialog(string basePath, bool elevated)
		{
			storage.Items.Add(LookupStrings.Get(1774002689));
			storage.SelectedIndex = 0;
			Content = DialogLayout.Build(this, () => source = new Source(account.Text, key.Password, (string)storage.SelectedItem), "OK", "Cancel",
				new Label { Content = "Account" }, account, new Label { Content = "Key" }, key, storage);
		}

		public Source GetSource()
		{
			return source;
		}
	}

	/// <summary>
	/// Asks for one line of text; GetText() is empty when the dialog is cancelled.
	/// </summary>
	public sealed class InputDialog : Window
	{
		private readonly TextBox input = new TextBox();

		private string text = string.Empty;

		public InputDialog(string title, string prompt, bool elevated)
		{
			Title = title;
			Content = DialogLayout.Build(this, () => text = input.Text, "OK", "Cancel", new Label { Content = prompt }, input);
		}

		public string GetText()
		{
			return text;
		}
	}

	/// <summary>
	/// Asks whether a file that exists already is overwritten: Overwrite is 1 to overwrite and 0 to
	/// skip, Remember is 1 when the answer holds for the rest of the transfers.
	/// </summary>
	public sealed class OverwriteDialog : Window
	{
		public int Overwrite;

		public int Remember;

		public OverwriteDialog(StorageEntry item, StorageEntry existing, bool elevated)
		{
			CheckBox remember = new CheckBox { Content = "Remember" };
			Content = DialogLayout.Build(this, () => Overwrite = 1, "Overwrite", "Skip",
				new Label { Content = item.fileName + " (" + item.SizeText + ")" },
				new Label { Content = existing.fileName + " (" + existing.SizeText + ")" }, remember);
			Closed += (sender, e) => Remember = remember.IsChecked == true ? 1 : 0;
		}
	}

	/// <summary>
	/// The program's name and version.
	/// </summary>
	public sealed class AboutDialog : Window
	{
		public AboutDialog(bool elevated)
		{
			AssemblyName name = Assembly.GetExecutingAssembly().GetName();
			Content = DialogLayout.Build(this, () => { }, "OK", null, new Label { Content = name.Name + " " + name.Version });
		}
	}

	internal static class DialogLayout
	{
		/// <summary>
		/// The rows, then a button that runs accept and closes, and one that only closes.
		/// </summary>
		public static StackPanel Build(Window window, System.Action accept, string acceptText, string cancelText, params UIElement[] rows)
		{
			window.SizeToContent = SizeToContent.WidthAndHeight;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 300 };
			foreach (UIElement row in rows)
			{
				panel.Children.Add(row);
			}
			Button ok = new Button { Content = acceptText, IsDefault = true, Margin = new Thickness(0, 10, 0, 0) };
			ok.Click += (sender, e) => { accept(); window.Close(); };
			panel.Children.Add(ok);
			if (cancelText != null)
			{
				panel.Children.Add(new Button { Content = cancelText, IsCancel = true });
			}
			return panel;
		}
	}
}
