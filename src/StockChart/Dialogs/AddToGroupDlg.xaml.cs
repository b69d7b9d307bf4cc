/*
 * Dialog that closes with a true result on OK and keeps the link-group combo box pointing at its
 * first entry whenever its items change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ModulusFE.Controls;

namespace StockChart.Dialogs
{

	/// <summary>
	/// Interaction logic for AddToGroupDlg.xaml
	/// </summary>
	public partial class AddToGroupDlg
	{

		public AddToGroupDlg()
		{
			InitializeComponent();
			// Subscribing after InitializeComponent, since the combo box exists only after that
			// call.
			cbLinkGroup.OnItemsChanged += new EventHandler(OnCBItemsChanged);
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		void OnCBItemsChanged(object sender, EventArgs e)
		{
			// An empty list is left with no selection.
			if (cbLinkGroup.HasItems)
				cbLinkGroup.SelectedIndex = 0;
		}
	}
}
