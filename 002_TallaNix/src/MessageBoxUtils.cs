/*
 * Static helpers that show a string, a list or a dictionary as text in a WinForms message box,
 * with a null caption shown as empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TallaNix.Data;
using DevExpress.XtraEditors;
using SSH.Eula.TmsClient;
using SSH.Eula.TmsClient.Wraps;

namespace TallaNix
{
    public static class MessageBoxUtils
    {
        public static void Show(string pValue, string pCaption)
        {
            MessageBox.Show(pValue, pCaption ?? "");
        }

        /// <summary>
        /// A null list shows no box at all, and null entries are left out, one line per remaining
        /// entry.
        /// </summary>
        public static void ShowList(IList pList, string pCaption)
        {
            if (pList != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (object value in pList)
                {
                    if (value != null)
                        sb.AppendLine(value.ToString());
                }
                
                MessageBox.Show(sb.ToString(), pCaption ?? "");
            }
        }

        public static void ShowDictionary(IDictionary pDictionary, string pCaption)
        {
            if (pDictionary != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (DictionaryEntry de in pDictionary)
                {
                    if (de.Value != null)
                    {
                        // The key is left-aligned in 80 characters and the value right-aligned in
                        // 30. Entries with a null value are omitted.
                        sb.AppendLine($"{de.Key,-80} {de.Value,30}");
                    }
                }

                MessageBox.Show(sb.ToString(), pCaption ?? "");
            }
        }
    }
}
