/*
 * Lets the user pick one or more datasheet templates from a list built from an XML response, then
 * exposes the chosen ids. The caller fills the list with InitTemplateDlg before showing the form.
 * Ids are kept in a list whose positions match the list box rows, so OK maps selected row indices
 * back to ids. The OK button is enabled only while a row is selected.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;

namespace LorriNor
{
	public class DatasheetTemplateDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox textBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Collections.ArrayList m_SelectedTemplateIds = new System.Collections.ArrayList();
		/// <summary>
		/// Template ids in the same order as listBox1 rows, so entry i is the id of row i; the two
		/// must grow together.
		/// </summary>
		private System.Collections.ArrayList m_TemplateIds = new System.Collections.ArrayList();
		/// <summary>
		/// Holds the ids chosen with OK; Cancel clears it, and it stays empty if the form closes
		/// without OK.
		/// </summary>
		public System.Collections.ArrayList TEMPLATEIDS
		{
			get
			{
				return m_SelectedTemplateIds;
			}
		}

		public DatasheetTemplateDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			EnableOKButton(false);
		}
		private void EnableOKButton(bool bEnable)
		{
			this.button1.Enabled = bEnable;
		}
		/// <summary>
		/// Init template dialog from response
		/// </summary>
		public bool InitTemplateDlg(string response)
		{
			try 
			{
				XPathDocument document = new XPathDocument(new StringReader(response));
				XPathNavigator navigator = document.CreateNavigator();
				
				XPathNodeIterator dataItemIterator = navigator.Select("//Template");
				while (dataItemIterator.MoveNext()) 
				{
					XPathNavigator dataItem = dataItemIterator.Current;
					string name = dataItem.GetAttribute(CommonUtil.NAME, "");
					string id = dataItem.GetAttribute(CommonUtil.TEMPLATEID, "");
					// A repeated id is skipped for both the row and the id, which keeps the index
					// pairing intact.
					if(!m_TemplateIds.Contains(id)) 
					{
						m_TemplateIds.Add(id);
						this.listBox1.Items.Add(name);
					}
				}
			}
			catch(Exception ex) 
			{
				// Rows added before the failure stay in the list, and the caller gets false.
				ExceptionMessage.getInstance().ShowMsg("OpenDatasheetByType Error", ex, this.Handle.ToInt32());
				return false;
			}
			return true;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			m_SelectedTemplateIds.Clear();
			ListBox.SelectedIndexCollection items = listBox1.SelectedIndices;
			for(int i = 0; i < items.Count; i++)
			{
				string id = (string)(m_TemplateIds[items[i]]);
				m_SelectedTemplateIds.Add(id);
			}
			Close();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			m_SelectedTemplateIds.Clear();
			Close();
		}

		private void listbox1_DoubleClick(object sender, System.EventArgs e)
		{
			// Double-click acts as OK only when exactly one row is selected, since the list allows
			// extended multi-selection.
			if(listBox1.SelectedIndices.Count == 1)
			{
				button1_Click(null, null);
			}
		}

		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(listBox1.SelectedIndices.Count < 1) 
			{
				EnableOKButton(false);
			}
			else 
			{
				EnableOKButton(true);
			}		
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			// Clears the selection first. FindString does a case-insensitive prefix search and
			// returns -1 when nothing matches, which leaves no row selected. The selection change
			// then re-runs the OK button check.
			listBox1.SelectedIndex = -1;
			if(textBox1.Text.Length == 0)
				return;
			int idx = listBox1.FindString(textBox1.Text);
			listBox1.SelectedIndex = idx;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// listBox1
			// 
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new System.Drawing.Point(4, 32);
			this.listBox1.Name = "listBox1";
			this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.listBox1.Size = new System.Drawing.Size(486, 355);
			this.listBox1.TabIndex = 0;
			this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
			this.listBox1.DoubleClick += new System.EventHandler(this.listbox1_DoubleClick);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(151, 393);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(81, 22);
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(262, 392);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(81, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "Cancel";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(4, 4);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(486, 20);
			this.textBox1.TabIndex = 4;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// DatasheetTemplateDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(494, 425);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.listBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DatasheetTemplateDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Select Datasheet Type";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
