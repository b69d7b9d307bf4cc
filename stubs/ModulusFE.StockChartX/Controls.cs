// Stand-in for the outside ModulusFE.StockChartX library's small controls: the toolbar's image
// buttons, the colour box of the property pages, and the date-time picker of the Xceed toolkit
// (reached through its XAML namespace).
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace ModulusFE.Controls
{
	public class ImageButton : Button
	{
	}

	// A button that stays in or out; IsChecked is a plain bool here.
	public class ToggleImageButton : ImageButton
	{
		public bool IsChecked { get; set; }

		protected override void OnClick()
		{
			IsChecked = !IsChecked;
			base.OnClick();
		}
	}
}

namespace ModulusFE.ChartElementProperties
{
	/// <summary>
	/// A box where the user types a colour such as #FF00FF00; text that is not a colour keeps the last one.
	/// </summary>
	public class ColorPropertyPresenter : TextBox
	{
		private Brush _value = new SolidColorBrush(Colors.Black);

		public Brush Value
		{
			get
			{
				try { _value = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Text)); }
				catch (System.FormatException) { }
				return _value;
			}
			set
			{
				_value = value;
				Text = ((SolidColorBrush)value).Color.ToString();
			}
		}
	}
}

namespace Xceed.Wpf.Toolkit
{
	// The picker's text is all StartEndTimeDlg uses.
	public class DateTimeUpDown : TextBox
	{
	}
}
