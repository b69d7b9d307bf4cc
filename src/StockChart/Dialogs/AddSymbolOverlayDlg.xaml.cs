/*
 * A dialog for a symbol and the scale side it goes on. The caller sets both properties and
 * Window_Loaded shows them; OK stores the trimmed symbol and the chosen alignment, then closes
 * with DialogResult true.
 */
using System;
using System.Windows;
using ModulusFE;

namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for AddSymbolOverlayDlg.xaml
	/// </summary>
	public partial class AddSymbolOverlayDlg
	{
		public string Symbol { get; set; }

		public ScaleAlignmentTypeEnum ScaleAlignment { get; set; }

		public AddSymbolOverlayDlg()
		{
			InitializeComponent();
			cbScale.ItemsSource = Enum.GetValues(typeof(ScaleAlignmentTypeEnum));
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			tbSym.Text = Symbol;
			cbScale.SelectedItem = ScaleAlignment;
			tbSym.Focus();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Symbol = tbSym.Text.Trim();
			ScaleAlignment = (ScaleAlignmentTypeEnum)cbScale.SelectedItem;
			DialogResult = true;
			Close();
		}
	}
}
