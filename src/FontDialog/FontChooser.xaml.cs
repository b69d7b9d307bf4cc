/*
 * A font picker window. The caller sets SelectedFontFamily and SelectedFontSize before showing it,
 * and Window_Loaded fills the family list and the size box from them. Choosing a family refills
 * the typeface list. OK writes the chosen family and size back and closes with DialogResult true;
 * with no family selected, or size text that does not parse, the caller's value stays.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace FontDialog
{
	/// <summary>
	/// Interaction logic for FontChooser.xaml
	/// </summary>
	public partial class FontChooser : Window
	{
		public FontFamily SelectedFontFamily { get; set; }

		public double SelectedFontSize { get; set; }

		public FontChooser()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lists the system's font families in their own sort order, with the selected one shown.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			List<FontFamilyListItem> families = Fonts.SystemFontFamilies.Select(f => new FontFamilyListItem(f)).ToList();
			families.Sort();
			foreach (FontFamilyListItem item in families)
			{
				lbFamilies.Items.Add(item);
				// Families are matched by Source, so the caller's FontFamily does not have to be
				// the same object as the system one.
				if (SelectedFontFamily != null && item.FontFamily.Source == SelectedFontFamily.Source)
					lbFamilies.SelectedItem = item;
			}
			if (lbFamilies.SelectedItem != null)
				lbFamilies.ScrollIntoView(lbFamilies.SelectedItem);
			tbSize.Text = SelectedFontSize.ToString(CultureInfo.CurrentCulture);
		}

		// The typefaces of the selected family, in their own sort order.
		private void lbFamilies_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			lbTypefaces.Items.Clear();
			FontFamilyListItem family = lbFamilies.SelectedItem as FontFamilyListItem;
			if (family == null)
				return;
			List<TypefaceListItem> typefaces = family.FontFamily.GetTypefaces().Select(t => new TypefaceListItem(t)).ToList();
			typefaces.Sort();
			foreach (TypefaceListItem item in typefaces)
				lbTypefaces.Items.Add(item);
			// Preselects the first typeface in sort order.
			lbTypefaces.SelectedIndex = 0;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			FontFamilyListItem family = lbFamilies.SelectedItem as FontFamilyListItem;
			if (family != null)
				SelectedFontFamily = family.FontFamily;
			double size;
			// Parsed in the current culture, as Window_Loaded wrote it, so 12,5 round-trips in a
			// culture with a decimal comma.
			if (double.TryParse(tbSize.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out size))
				SelectedFontSize = size;
			DialogResult = true;
			Close();
		}
	}
}
