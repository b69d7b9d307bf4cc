using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
namespace FontDialog
{
	/// <summary>
	/// Picks the name to show from a font's names in several languages.
	/// </summary>
	internal static class NameDictionaryHelper
	{
		/// <summary>
		/// Returns the name for the current UI culture's language, else the en-us name, else the
		/// first one, else an empty string.
		/// </summary>
		public static string GetDisplayName(LanguageSpecificStringDictionary nameDictionary)
		{
			string name;
			if (nameDictionary.TryGetValue(XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag), out name))
				return name;
			if (nameDictionary.TryGetValue(XmlLanguage.GetLanguage("en-us"), out name))
				return name;
			foreach (KeyValuePair<XmlLanguage, string> pair in nameDictionary)
				return pair.Value;
			return string.Empty;
		}
	}
}
