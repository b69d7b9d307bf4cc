// Stand-in for the outside StiGuiNetLib GUI library's combo box, which tells when its items change.
using System;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace ModulusFE.Controls
{
	public class StiComboBox : ComboBox
	{
		public new event EventHandler OnItemsChanged;

		public StiComboBox()
		{
			((INotifyCollectionChanged)Items).CollectionChanged += delegate
			{
				if (OnItemsChanged != null)
					OnItemsChanged(this, EventArgs.Empty);
			};
		}
	}
}
