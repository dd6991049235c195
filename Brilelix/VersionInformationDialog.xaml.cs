using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Brilelix.Core.ViewModels;

namespace Brilelix
{
	public partial class VersionInformationDialog
	{
		public VersionInformationDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The button is also IsCancel, so Escape closes the dialog without this handler.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void UiVersionTextBlock_Loaded(object sender, RoutedEventArgs e)
		{
			UiVersionTextBlock.Text = Assembly.GetExecutingAssembly().FullName;
		}

		private void CoreVersionTextBlock_Loaded(object sender, RoutedEventArgs e)
		{
			// Reads the assembly that defines MainWindowViewModel, so this shows the core library's identity
			// even though the dialog lives in the user interface assembly.
			CoreVersionTextBlock.Text = Assembly.GetAssembly(typeof (MainWindowViewModel)).FullName;
		}
	}
}
