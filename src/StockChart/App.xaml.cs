using System.Windows;

namespace StockChart
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// The command-line arguments, read by MainWindow.Window_Initialized.
		/// </summary>
		public static string[] m_strArgs;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			m_strArgs = e.Args;
		}
	}
}
