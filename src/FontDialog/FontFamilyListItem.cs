using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
namespace FontDialog
{
	/// <summary>
	/// Represents a line displaying the name of a font family.
	/// </summary>
	internal class FontFamilyListItem : TextBlock, IComparable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FontFamilyListItem"/> class.
		/// </summary>
		/// <param name="fontFamily">The font family represented by the list item.</param>
		public FontFamilyListItem(FontFamily fontFamily)
		{
			// The name is computed once and reused for the text, the tooltip, ToString and
			// sorting.
			_displayName = GetDisplayName(fontFamily);
			FontFamily = fontFamily;

			Text = _displayName;
			ToolTip = _displayName;
			// Names of symbol fonts are drawn in the system message font so they stay readable.
			// The item's own FontFamily property still holds the symbol family.
			if (IsSymbolFont(fontFamily))
			{
				TextRange textRange = new TextRange(ContentStart, ContentEnd);
				textRange.ApplyPropertyValue(FontFamilyProperty, SystemFonts.MessageFontFamily);
			}
		}

		/// <summary>
		/// Returns a <see cref="String" /> representing the font family in the default culture.
		/// </summary>
		/// <returns>A <see cref="String"/> with the English name of the font family.</returns>
		public override String ToString()
		{
			return _displayName;
		}

		/// <summary>
		/// Compares the list item to another object, using the current CultureInfo.
		/// </summary>
		/// <param name="obj">The object to compare against.</param>
		/// <remarks>
		/// This method is on IComparable and used by the ListControl classes
		/// to sort them.
		/// </remarks>
		int IComparable.CompareTo(object obj)
		{
			// This is a case-insensitive, current-culture comparison against obj.ToString(), so
			// any object can be compared. A null obj throws.
			return String.Compare(_displayName, obj.ToString(), true, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Returns whether the font family is a symbol font.
		/// </summary>
		/// <param name="fontFamily">The font family to test.</param>
		/// <returns>True if the font family is marked as a symbol font.</returns>
		internal static bool IsSymbolFont(FontFamily fontFamily)
		{
			// The answer comes from the first typeface whose glyph typeface loads, and later
			// typefaces are not checked. A typeface that throws is skipped. If none loads, the
			// result is false.
			foreach (Typeface typeface in fontFamily.GetTypefaces())
			{
				GlyphTypeface glyphTypeface;
				try
				{
					if (typeface.TryGetGlyphTypeface(out glyphTypeface))
					{
						return glyphTypeface.Symbol;
					}
				}
				catch (Exception e)
				{
					System.Console.WriteLine("Exception caught" + e);
				}
			}
			return false;
		}

		#region internal methods

		/// <summary>
		/// Gets the localized name of the font family to display.
		/// </summary>
		/// <param name="family">The familyname to evaluate.</param>
		/// <returns>The name of the font family.</returns>
		internal static string GetDisplayName(FontFamily family)
		{
			// NameDictionaryHelper picks which of the family's localized names is shown.
			return NameDictionaryHelper.GetDisplayName(family.FamilyNames);
		}

		#endregion

		#region private and protected properties and fields

		private string _displayName;
		#endregion
	}


}
