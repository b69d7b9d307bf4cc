/*
 * Declares the chart themes as numbered values and a dialog to pick one. InitControls fills the
 * combo box in the same order as the enum, so an item's index equals the theme's value. It then
 * selects the chart's current theme. OK applies the selected theme and closes the dialog, and
 * Apply applies it without closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace StockChart
{
	/// <summary>
	/// Values run from 0 to 7 in declaration order and must match the combo box item order.
	/// </summary>
	enum Themes
	{
		BlackGloss= 0,
		BureauBlack,
		WhistlerBlue,
		BureauBlue,
		ShinyBlue,
		ShinyRed,
		ExpressionDark,
		ExpressionLight
	}
}

namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for ThemesDlg.xaml
	/// </summary>
	public partial class ThemesDlg
	{
		#region "Constructor/destructor"

		public ThemesDlg(MainWindow wnd)
		{
			_wnd = wnd;
			InitializeComponent();
		}

		private void InitControls(object sender, EventArgs e)
		{
			cbThemes.Items.Insert(0, "Black Gloss");
			cbThemes.Items.Insert(1, "Bureau Black");
			cbThemes.Items.Insert(2, "Whistler Blue");
			cbThemes.Items.Insert(3, "Bureau Blue");
			cbThemes.Items.Insert(4, "Shiny Blue");
			cbThemes.Items.Insert(5, "Shiny Red");
			cbThemes.Items.Insert(6, "Expression Dark");
			cbThemes.Items.Insert(7, "Expression Light");

			// Selects the item whose index equals the chart's current theme number.
			cbThemes.SelectedIndex = _wnd._stockChartX.Theme;
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			_wnd.ApplyTheme(cbThemes.SelectedIndex);
			Close();
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			_wnd.ApplyTheme(cbThemes.SelectedIndex);
		}

		#endregion

		#region "Private members"
		private MainWindow _wnd;
		#endregion

	}
}
