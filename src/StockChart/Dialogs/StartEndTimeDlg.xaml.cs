/*
 * Dialog for editing a daily start and end time and whether that range is enabled. The caller sets
 * the three properties, Window_Loaded shows the times in 12-hour form, and OK parses the boxes and
 * writes the values back. If either time fails to parse, a message appears and the dialog stays
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for StartEndTimeDlg.xaml
	/// </summary>
	public partial class StartEndTimeDlg
	{
		public bool TimeRangeEnabled
		{ get; set; }

		public TimeSpan StartTime
		{ get; set; }

		public TimeSpan EndTime
		{ get; set; }

		public StartEndTimeDlg()
		{
			// Uses the main window as owner so CenterOwner has a window to center on.
			Owner = Application.Current.MainWindow;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			((MainWindow)Application.Current.MainWindow).SetLanguageDictionary(this);
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Only hours, minutes and seconds are kept, for formatting. For example, 13:05:00
			// becomes "1:05 PM".
			DateTime dt = new DateTime(1, 1, 1, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
			m_tpStart.Text = dt.ToString("h:mm tt");
			dt = new DateTime(1, 1, 1, EndTime.Hours, EndTime.Minutes, EndTime.Seconds);
			m_tpEnd.Text = dt.ToString("h:mm tt");

			m_cbTimeRange.IsChecked = TimeRangeEnabled;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// An indeterminate checkbox counts as disabled.
			TimeRangeEnabled = m_cbTimeRange.IsChecked.HasValue ? m_cbTimeRange.IsChecked.Value : false;

			DateTime start;
			// Returns early so the properties stay unchanged and the user can correct the text.
			if (!DateTime.TryParse(m_tpStart.Text, out start))
			{
				MessageBoxHelper.PrepToCenterMessageBoxOnWindow(this);
				MessageBox.Show("Invalid Start Time, please try again.", "Start/End Time", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			DateTime end;
			if (!DateTime.TryParse(m_tpEnd.Text, out end))
			{
				MessageBoxHelper.PrepToCenterMessageBoxOnWindow(this);
				MessageBox.Show("Invalid End Time, please try again.", "Start/End Time", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// Keeps only the time of day from the parsed value. "1:05 PM" gives 13:05:00.
			StartTime = start.TimeOfDay;
			EndTime = end.TimeOfDay;

			DialogResult = true;
			Close();
		}

		private void btnCxl_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
