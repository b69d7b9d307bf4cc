/*
 * Edits a chart's scrollbar height and scroller visibility live, writing each control change
 * straight to the passed chart. There is no OK step that applies the values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for ScrollbarHeightDlg.xaml
	/// </summary>
	public partial class ScrollbarHeightDlg
	{
		private ModulusFE.StockChartX _chart;

		public ScrollbarHeightDlg(ModulusFE.StockChartX chart)
		{
			_chart = chart;

			InitializeComponent();
		}

		private void heightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			_chart.ScrollbarHeight = heightSlider.Value;
		}

		private void checkBox1_Click(object sender, RoutedEventArgs e)
		{
			_chart.IsChartScrollerVisible = (e.Source as CheckBox).IsChecked.Value;
		}

		private void Window_Initialized(object sender, EventArgs e)
		{
			// Seeds the controls from the chart's current state.
			ckVisible.IsChecked = _chart.IsChartScrollerVisible;
			heightSlider.Value = _chart.ScrollbarHeight;
			// The handler is attached only after the slider is seeded, so setting its starting
			// value does not write back to the chart.
			heightSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(heightSlider_ValueChanged);
		}

	}
}
