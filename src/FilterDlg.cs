using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml;
using System.Collections;

using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System.IO;

namespace LorriNor
{
    /// <summary>
    /// Modeless Dialog class
    /// </summary>
    /// <remarks>
    /// for Filters
    /// </remarks>
    public partial class FilterDlg : Form
    {
        // this is how it's used to determine the filter to apply
        private bool m_bAttach = false;
        private string m_filterName;

        // everything below is only used within this class
        private bool m_bCurrentFilter = false;


        /// <summary>
        /// ArrayList to store pair of strings
        /// </summary>
        private System.Collections.ArrayList m_pair = new System.Collections.ArrayList();

        public bool ATTACHED
        {
            get { return m_bAttach; }
            set { m_bAttach = value; }
        }
        public string FILTERNAME
        {
            get { return m_filterName; }
        } 

        /// <summary>
        /// Constructor
        /// </summary>
        public FilterDlg()
        {
            InitializeComponent();
        }


        /// <summary>
        /// initialize filters on the background according to the Customized Document Property
        /// items of the workbook.
        /// </summary>
        /// <returns>true if the initialization is successful</returns>
        public bool InitFilters(string strFilters)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;
            // DTDs are ignored and no resolver is set, so no external entity in the stored filter
            // text is fetched.
            XPathDocument xpdoc = new XPathDocument(XmlReader.Create(new System.IO.StringReader(strFilters), readerSettings));
            XPathNavigator xpn = xpdoc.CreateNavigator();

            XPathNavigator xpnFilters = xpn.SelectSingleNode("//" + CommonUtil.FILTERS);

            // Returns false without filling the list when there is no Filters element or no Filter
            // element.
            if (xpnFilters == null)
                return false;

            string currentFilterKeyValue = xpnFilters.GetAttribute("CurrentFilter", "");

            // A current filter counts only when the attribute is not empty.
            if ( currentFilterKeyValue.Length != 0)
            {
                m_bCurrentFilter = true;
            }

            // construct a sorted dictionary to have entries in a alphabetical order.
            SortedDictionary<string, string> sortedDic = new SortedDictionary<string, string>();
            // add the default special filter
            sortedDic.Add(CommonUtil.NO_FILTER_OPTION, CommonUtil.NOTHING);
            
            XPathNodeIterator xpnItFils = xpn.Select("//" + CommonUtil.FILTER);
            if (xpnItFils.Count == 0)
                return false;

            while (xpnItFils.MoveNext())
            {
                XPathNavigator xpnode = xpnItFils.Current;
                // store the filter name with title as key to make entries of the item
                // in listbox are displayed in alphabetical order.
                string titleKeyValue = xpnode.GetAttribute(CommonUtil.TITLE, "");
                string nameKeyValue = xpnode.GetAttribute(CommonUtil.NAME, "");
                // When two filters share a title, only the first one is kept.
                if (!sortedDic.ContainsKey(titleKeyValue))
                    sortedDic.Add(titleKeyValue, nameKeyValue);
            }

            // create temporary StringPair entries list on the basis of the sorted dictionary
            foreach (KeyValuePair<string, string> item in sortedDic )
            {
                StringPair pairStrs;
                // v1 holds the filter name and v2 the title shown. An m_pair index equals the list
                // box index, which button1_Click relies on.
                pairStrs.v1 = item.Value;
                pairStrs.v2 = item.Key;
                m_pair.Add(pairStrs);
            }

            for (int i = 0; i < m_pair.Count; i++)
            {
                StringPair pairStrs = (StringPair)m_pair[i];

                this.listBox1.Items.Add(pairStrs.v2);

                // inform user about the current filter
                if (m_bCurrentFilter && (String.Compare(pairStrs.v1, currentFilterKeyValue, true) == 0))
                {
                    this.listBox1.SetSelected(i, true);
                }

            }

            // The box is checked only when the registry says the filter is attached and the
            // workbook names a current filter.
            if (GetFilterKey() && m_bCurrentFilter)
            {
                this.checkBox1.Checked = true;
            }
            else
            {
                this.checkBox1.Checked = false;
            }
                           
            

            return true;
        }

		/// <summary>
		/// With Attach Permanently check, write it to the registry
		/// </summary>
		public void StoreAttachedStatus()
		{
			// Writes m_bAttach, which follows the check box.
			SetFilterKey(m_bAttach);
		}

        /// <summary>
        /// Event function - if "checkBox1" is checked
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkBox1.Checked)
            {
                m_bAttach = true;
            }
            else
            {
                m_bAttach = false;
            }
        }

        /// <summary>
        /// Event function - if "Ok" button is clicked
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // With more than one item selected, the last selected index wins; with none selected,
            // the name stays null. The no-filter entry gives CommonUtil.NOTHING.
            m_filterName = null;

            ListBox.SelectedIndexCollection itemsIndex = this.listBox1.SelectedIndices;

            for (int i = 0; i < itemsIndex.Count; i++)
            {
                StringPair pairStrs = (StringPair)m_pair[itemsIndex[i]];
                m_filterName = pairStrs.v1;
            }

            Close();
        }

        /// <summary>
        /// Event function - if "Cancel" button is clicked
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            m_filterName = null;
            
            Close();
        }

        /// <summary>
        /// set filter key value in the registry
        /// </summary>
		private void SetFilterKey(bool bAttached)
		{
			try
			{
				RegistryKey rkey = Registry.CurrentUser;
				RegistryKey userkey = null;

				userkey = rkey.OpenSubKey(CommonUtil.FILTERKEY, true);
				if (userkey == null)
				{
					userkey = rkey.CreateSubKey(CommonUtil.FILTERKEY);
				}

                userkey.SetValue(CommonUtil.PERMANENTFILTER, bAttached.ToString(), RegistryValueKind.String);
                userkey.Close();
			}
			catch (Exception e)
			{
                string msg = "Failed to set 'Permanent Filter Attached' registry key value" + e.Message + e.StackTrace;
                // Any failure becomes a plain Exception with the message and stack trace in its
                // text, so the original type is lost.
                throw new Exception(msg);
			}
		}

        /// <summary>
        /// get filter key value
        /// </summary>
		private bool GetFilterKey()
		{
			try
			{
				// We are using Registry to store the permanent filter status across sessions 
				RegistryKey rkey = Registry.CurrentUser;
				RegistryKey userkey = null;

				userkey = rkey.OpenSubKey(CommonUtil.FILTERKEY, true);
				if (userkey == null)
					return false;
				
                string filterkeystr;
                // The key is closed after this one read.
                using (userkey)
                    filterkeystr = userkey.GetValue(CommonUtil.PERMANENTFILTER).ToString();

				// A missing value, or text other than "True" or "False", throws and is caught
				// below as false.
				if (filterkeystr.Length > 0)
					return bool.Parse(filterkeystr);

				// Default and Empty Case
				return false;
			}
			catch ( Exception e )
			{
                Trace.WriteLine(e.Message);
				return false;
			}
		}

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            // A double-click acts as OK only when exactly one item is selected.
            if (listBox1.SelectedIndices.Count == 1)
            {
                button1_Click(null, null);
            }
        }
    }
}
