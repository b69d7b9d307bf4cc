using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using ModulusFE.OMS.Interface;

namespace StockChart.ChartDataGrid
{
	/// <summary>
	/// Interaction logic for ChartDataGridWindow.xaml: the user edits the bars in place.
	/// </summary>
	public partial class ChartDataGridWindow
	{
		/// <summary>
		/// The bars the window was given, with the user's edits.
		/// </summary>
		public List<BarData> ListBarData { get; private set; }

		public ChartDataGridWindow(List<BarData> listBarData)
		{
			InitializeComponent();
			ListBarData = listBarData;
			dataGrid.ItemsSource = ListBarData;
		}

		// A cell still being edited when the window closes is kept too.
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
		}
	}
}
