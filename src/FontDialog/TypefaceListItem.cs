using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
namespace FontDialog
{
	/// <summary>
	/// Represents a line displaying the properties of a type face.
	/// </summary>
	internal class TypefaceListItem : TextBlock, IComparable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TypefaceListItem"/> class.
		/// </summary>
		/// <param name="typeface">The typeface.</param>
		public TypefaceListItem(Typeface typeface)
		{
			_displayName = GetDisplayName(typeface);
			// Faces with simulated bold or oblique sort after real faces.
			_simulated = typeface.IsBoldSimulated || typeface.IsObliqueSimulated;
			FontFamily = typeface.FontFamily;
			FontWeight = typeface.Weight;
			FontStyle = typeface.Style;
			FontStretch = typeface.Stretch;

			Text = _displayName;
			ToolTip = _displayName;
			// Symbol-font names are drawn in the message font so they stay readable.
			if (FontFamilyListItem.IsSymbolFont(typeface.FontFamily))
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
		/// Gets the <see cref="Typeface"/> the list item represents.
		/// </summary>
		/// <value>The typeface.</value>
		public Typeface Typeface
		{
			// A new Typeface is built from the item's current font properties on each call.
			get { return new Typeface(FontFamily, FontStyle, FontWeight, FontStretch); }
		}

		/// <summary>
		/// Compares the list item to another object.
		/// </summary>
		/// <param name="obj">The object to compare against.</param>
		/// <remarks>
		/// This method is on IComparable and used by the ListControl classes
		/// to sort them.
		/// </remarks>
		int IComparable.CompareTo(object obj)
		{
			// This item sorts before any object that is not a TypefaceListItem, including null.
			var typefaceListItem = obj as TypefaceListItem;
			if (typefaceListItem == null)
				return -1;

			if (_simulated != typefaceListItem._simulated)
				return _simulated ? 1 : -1;

			// The weight difference is reduced to -1 or 1, so lighter faces come first.
			int result = FontWeight.ToOpenTypeWeight() - typefaceListItem.FontWeight.ToOpenTypeWeight();
			if (result != 0)
				return result > 0 ? 1 : -1;

			FontStyle style = FontStyle;
			FontStyle style2 = typefaceListItem.FontStyle;
			// Normal style sorts first, then Italic, then any other style such as Oblique.
			if (style != style2)
			{
				if (style == FontStyles.Normal)
					return -1;
				if (style2 == FontStyles.Normal)
					return 1;
				return style == FontStyles.Italic ? -1 : 1;
			}

			FontStretch stretch = FontStretch;
			FontStretch stretch2 = typefaceListItem.FontStretch;
			// Normal stretch sorts first, then narrower before wider; for example, Condensed comes
			// before Expanded.
			if (stretch != stretch2)
			{
				if (stretch == FontStretches.Normal)
					return -1;
				if (stretch2 == FontStretches.Normal)
					return 1;
				return stretch.ToOpenTypeStretch() < stretch2.ToOpenTypeStretch() ? -1 : 1;
			}

			return 0;
		}

		internal static string GetDisplayName(Typeface typeface)
		{
			return NameDictionaryHelper.GetDisplayName(typeface.FaceNames);
		}

		private string _displayName;
		private bool _simulated;
	}


}
