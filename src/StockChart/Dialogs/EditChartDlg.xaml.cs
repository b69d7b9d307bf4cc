/*
 * A dialog whose only code closes it with DialogResult true when OK is clicked.
 */
using System.Windows;

namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for EditChartDlg.xaml
	/// </summary>
	public partial class EditChartDlg
	{
		public EditChartDlg()
		{
			InitializeComponent();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
