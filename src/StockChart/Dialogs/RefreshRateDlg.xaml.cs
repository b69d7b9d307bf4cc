/*
 * Dialog for choosing a refresh rate from three fixed options. The window is its own data context,
 * so XAML bindings to RefreshRate read this instance and are told of changes through
 * PropertyChanged. OK and Cancel set DialogResult before closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace StockChart.Dialogs
{
	/// <summary>
	/// Interaction logic for RefreshRateDlg.xaml
	/// </summary>
	public partial class RefreshRateDlg
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public int RefreshRate
		{
			get { return m_nRefreshRate; }
			set
			{
				m_nRefreshRate = value;
				NotifyPropertyChanged("RefreshRate");
			}
		}

		public RefreshRateDlg()
		{
			InitializeComponent();
			DataContext = this;
			// Items are added in this order, so their indexes are 0 for 20 fps, 1 for 40 fps and 2
			// for Unlimited.
			m_cbRefreshRate.Items.Add("20 fps");
			m_cbRefreshRate.Items.Add("40 fps");
			m_cbRefreshRate.Items.Add("Unlimited");
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void btnCxl_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		protected void NotifyPropertyChanged(string name)
		{
			// Raises the event only when something has subscribed.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		private int m_nRefreshRate;
	}
}
