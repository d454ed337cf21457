/*
 * Modal picker that lists sort choices read from an XML string and reports the chosen one.
 * InitSorts stores each SORT element's NAME and TITLE as a pair in m_pair and shows the titles in
 * the same order, so a list index is also an index into m_pair. OK or a double click leaves the
 * chosen NAME in SORTNAME, and Cancel leaves it null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;

namespace LorriNor
{
	public class SortDlg : Form
	{
		public string SORTNAME
		{
			get
			{
				return this.m_sortName;
			}
		}

		public SortDlg()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// returns false when the document has no SORT element; pairs are appended, so a second
		/// call adds to the earlier list
		/// </summary>
		public bool InitSorts(string strSorts)
		{
			XPathDocument xpathDocument = new XPathDocument(new StringReader(strSorts));
			XPathNavigator xpathNavigator = xpathDocument.CreateNavigator();
			XPathNodeIterator xpathNodeIterator = xpathNavigator.Select("//" + CommonUtil.SORT);
			if (xpathNodeIterator.Count == 0)
			{
				return false;
			}
			while (xpathNodeIterator.MoveNext())
			{
				XPathNavigator current = xpathNodeIterator.Current;
				StringPair stringPair;
				stringPair.v1 = current.GetAttribute(CommonUtil.NAME, "");
				stringPair.v2 = current.GetAttribute(CommonUtil.TITLE, "");
				this.m_pair.Add(stringPair);
			}
			for (int i = 0; i < this.m_pair.Count; i++)
			{
				StringPair stringPair = (StringPair)this.m_pair[i];
				this.listBox1.Items.Add(stringPair.v2);
			}
			return true;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			this.m_sortName = null;
			ListBox.SelectedIndexCollection selectedIndices = this.listBox1.SelectedIndices;
			// with nothing selected SORTNAME stays null; otherwise the loop keeps the name at the
			// last selected index
			for (int i = 0; i < selectedIndices.Count; i++)
			{
				StringPair stringPair = (StringPair)this.m_pair[selectedIndices[i]];
				this.m_sortName = stringPair.v1;
			}
			base.Close();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			this.m_sortName = null;
			base.Close();
		}

		private void listBox1_DoubleClick(object sender, EventArgs e)
		{
			// acts as OK only when exactly one item is selected
			if (this.listBox1.SelectedIndices.Count == 1)
			{
				this.button1_Click(null, null);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.listBox1 = new ListBox();
			this.button1 = new Button();
			this.button2 = new Button();
			base.SuspendLayout();
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new Point(9, 12);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new Size(221, 212);
			this.listBox1.TabIndex = 0;
			this.listBox1.DoubleClick += new EventHandler(this.listBox1_DoubleClick);
			this.button1.Location = new Point(28, 230);
			this.button1.Name = "button1";
			this.button1.Size = new Size(74, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			this.button2.Location = new Point(130, 230);
			this.button2.Name = "button2";
			this.button2.Size = new Size(78, 22);
			this.button2.TabIndex = 2;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new EventHandler(this.button2_Click);
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(238, 260);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.listBox1);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "SortDlg";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Select Sort";
			base.ResumeLayout(false);
		}

		private string m_sortName;

		private IContainer components;

		private ListBox listBox1;

		private Button button1;

		private Button button2;

		private ArrayList m_pair = new ArrayList();
	}
}
