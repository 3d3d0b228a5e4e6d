/*
 * Small helpers that show a text, the lines of a list, or a dictionary's entries in a standard
 * message box. A null caption becomes empty, a null list or dictionary shows nothing, and null
 * elements and null values are left out.
 */
using System.Collections;
using System.Windows.Forms;
using System.Text;

namespace TallaNix
{
	public static class MessageBoxUtils
	{
		public static void Show(string pValue, string pCaption)
		{
			MessageBox.Show(pValue, pCaption ?? "");
		}

		public static void ShowList(IList pList, string pCaption)
		{
			if (pList != null)
			{
				var txt = new StringBuilder();
				foreach (var el in pList)
				{
					if (el != null) txt.AppendLine(el.ToString());
				}
				MessageBox.Show(txt.ToString(), pCaption ?? "");
			}
		}

		public static void ShowDictionary(IDictionary pDictionary, string pCaption)
		{
			if (pDictionary != null)
			{
				var txt = new StringBuilder();
				foreach (DictionaryEntry entry in pDictionary)
				{
					if (entry.Value != null)
					{
						// The key is left-aligned in 80 characters and the value right-aligned in
						// 30.
						txt.AppendLine(string.Format("{0,-80} {1,30}", entry.Key, entry.Value));
					}
				}
				MessageBox.Show(txt.ToString(), pCaption ?? "");
			}
		}
	}
}
