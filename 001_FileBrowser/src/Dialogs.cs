using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace FileBrowser
{
	/// <summary>
	/// The source dialog: the account, its key and the storage. zrz() is null when it is closed
	/// without a choice.
	/// </summary>
	public sealed class II11IliI1lI1 : Window
	{
		private readonly TextBox account = new TextBox();

		private readonly PasswordBox key = new PasswordBox();

		private readonly ComboBox storage = new ComboBox();

		private cva source;

		public II11IliI1lI1(string basePath, bool elevated)
		{
			storage.Items.Add(diq.xum(1774002689));
			storage.SelectedIndex = 0;
			Content = DialogLayout.Build(this, () => source = new cva(account.Text, key.Password, (string)storage.SelectedItem), "OK", "Cancel",
				new Label { Content = "Account" }, account, new Label { Content = "Key" }, key, storage);
		}

		public cva zrz()
		{
			return source;
		}
	}

	/// <summary>
	/// Asks for one line of text; aaip() is empty when the dialog is cancelled.
	/// </summary>
	public sealed class lIl11lilI1ll : Window
	{
		private readonly TextBox input = new TextBox();

		private string text = string.Empty;

		public lIl11lilI1ll(string title, string prompt, bool elevated)
		{
			Title = title;
			Content = DialogLayout.Build(this, () => text = input.Text, "OK", "Cancel", new Label { Content = prompt }, input);
		}

		public string aaip()
		{
			return text;
		}
	}

	/// <summary>
	/// Asks whether a file that exists already is overwritten: aafw is 1 to overwrite and 0 to
	/// skip, aafx is 1 when the answer holds for the rest of the transfers.
	/// </summary>
	public sealed class l1I1il1I1lI1i : Window
	{
		public int aafw;

		public int aafx;

		public l1I1il1I1lI1i(cuz item, cuz existing, bool elevated)
		{
			CheckBox remember = new CheckBox { Content = "Remember" };
			Content = DialogLayout.Build(this, () => aafw = 1, "Overwrite", "Skip",
				new Label { Content = item.fileName + " (" + item.ii1i1i1IIlll + ")" },
				new Label { Content = existing.fileName + " (" + existing.ii1i1i1IIlll + ")" }, remember);
			Closed += (sender, e) => aafx = remember.IsChecked == true ? 1 : 0;
		}
	}

	/// <summary>
	/// The program's name and version.
	/// </summary>
	public sealed class lIi1iIlIIIII : Window
	{
		public lIi1iIlIIIII(bool elevated)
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
