/*
 * Shows a Status tab for a selection of fields whose properties differ, so the user can set lock,
 * secure and hold flags on all of them at once. The first time the tab is entered, a
 * FieldStatusModel is created, which queries the service, and its 0, 1 or 2 values are shown on
 * the check boxes, with 2 shown as indeterminate. The click handlers write the user's choices back
 * into that model. Ok then sends them through ApplyValues, to every selected field when the
 * apply-to-all box is checked and otherwise to the first field only.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Xml.XPath;


namespace LorriNor
{
    class PropertyDlgNonUniformSelection : Form
    {
        private Datasheet m_datasheet;

        //All ValueAreas
        private ArrayList m_selectedFields;//Arraylist --> ValueArea

        private ArrayList m_vuList = new ArrayList(); 

        #region tabViewModel
        /// <summary>
        /// Created on the first Enter of the Status tab; it stays null if the tab is never entered,
        /// and in that case Ok sends nothing.
        /// </summary>
        private FieldStatusModel m_statusTab;

        #endregion

        private System.ComponentModel.IContainer components;
        private TabControl tabControl1;
        private Button button1;
        private Button button2;
        private TabPage StatusTab;
        private GroupBox groupBoxStatus;
        private GroupBox groupBoxAssociatedHold;
        private Label groupBoxStatusLabel;
        private CheckBox groupBoxStatusLocked;
        private CheckBox groupBoxStatusSecured;
        private CheckBox groupBoxStatusOnHold;
        private Label groupBoxonHoldLabel;
        private CheckBox checkBoxApplyToAllSelectedFields;

 
        internal PropertyDlgNonUniformSelection(Datasheet ds, ArrayList selectedFiltered)
        {
            this.m_datasheet = ds;
            this.m_selectedFields = selectedFiltered;


            InitializeComponent();

        }


        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (m_statusTab != null)
            {
                // An unchecked apply-to-all box passes firstOnly as true, so only the first
                // selected field is updated.
                m_statusTab.ApplyValues(!checkBoxApplyToAllSelectedFields.Checked);
            }
            // Setting DialogResult closes the form when it is shown modally.
            DialogResult=DialogResult.OK;
        }

        private void StatusTab_OnEnter(object sender, EventArgs e)
        {
            // This check stops a later re-entry of the tab from sending another status request and
            // overwriting the user's edits.
            if (m_statusTab == null)
            {
                m_statusTab = new FieldStatusModel(this.m_datasheet, this.m_selectedFields);
                // Checked is set first and Indeterminate then overrides it for 2; for example,
                // Locked 1 shows checked, 0 unchecked and 2 indeterminate.
                groupBoxStatusLocked.Checked = m_statusTab.m_Locked > 0;
                if (m_statusTab.m_Locked == 2)
                {
                    groupBoxStatusLocked.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                }
                groupBoxStatusSecured.Checked = m_statusTab.m_Secured > 0;
                if (m_statusTab.m_Secured == 2)
                {
                    groupBoxStatusSecured.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                }
                groupBoxStatusOnHold.Checked = m_statusTab.m_Held > 0;
                if (m_statusTab.m_Held == 2)
                {
                    groupBoxStatusOnHold.CheckState = System.Windows.Forms.CheckState.Indeterminate;
                }
                groupBoxonHoldLabel.Text = m_statusTab.m_strHoldReason;
            }
        }

        /// <summary>
        /// The click handlers assume m_statusTab has already been created by StatusTab_OnEnter.
        /// </summary>
        private void groupBoxStatusLocked_Click(object sender, EventArgs e)
        {
            // Without CANLOCK the box still toggles on screen, but the model keeps its value, so
            // Ok sends the state that was read.
            if (PrivilegeCheck.GetInstance().CANLOCK)
            {
                m_statusTab.m_Locked = groupBoxStatusLocked.Checked ? 1 : 0;
            }
        }

        private void groupBoxStatusSecured_Click(object sender, EventArgs e)
        {
            if (PrivilegeCheck.GetInstance().CANSECURE)
            {
                m_statusTab.m_Secured = groupBoxStatusSecured.Checked ? 1 : 0;
            }
        }

        private void groupBoxStatusOnHold_Click(object sender, EventArgs e)
        {
            m_statusTab.m_Held = groupBoxStatusOnHold.Checked ? 1 : 0;
            if (m_statusTab.m_Held > 0)
            {
                // A hold is picked each time the box becomes checked; unchecking it leaves the
                // previous hold ID in the model.
                m_statusTab.m_holdID = RequestDelegate.GetInstance().SelectAssoHold();
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.StatusTab = new System.Windows.Forms.TabPage();
            this.groupBoxStatus = new System.Windows.Forms.GroupBox();
            this.groupBoxStatusLabel = new System.Windows.Forms.Label();
            this.groupBoxStatusLocked = new System.Windows.Forms.CheckBox();
            this.groupBoxStatusSecured = new System.Windows.Forms.CheckBox();
            this.groupBoxStatusOnHold = new System.Windows.Forms.CheckBox();
            this.groupBoxAssociatedHold = new System.Windows.Forms.GroupBox();
            this.groupBoxonHoldLabel = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.checkBoxApplyToAllSelectedFields = new System.Windows.Forms.CheckBox();
            this.tabControl1.SuspendLayout();
            this.StatusTab.SuspendLayout();
            this.groupBoxStatus.SuspendLayout();
            this.groupBoxAssociatedHold.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.StatusTab);
            this.tabControl1.Location = new System.Drawing.Point(10, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(345, 258);
            this.tabControl1.TabIndex = 0;
            // 
            // StatusTab
            // 
            this.StatusTab.Controls.Add(this.groupBoxStatus);
            this.StatusTab.Controls.Add(this.groupBoxAssociatedHold);
            this.StatusTab.Location = new System.Drawing.Point(4, 22);
            this.StatusTab.Name = "StatusTab";
            this.StatusTab.Padding = new System.Windows.Forms.Padding(3);
            this.StatusTab.Size = new System.Drawing.Size(337, 232);
            this.StatusTab.TabIndex = 0;
            this.StatusTab.Text = "Status";
            this.StatusTab.UseVisualStyleBackColor = true;
            this.StatusTab.Enter += new System.EventHandler(this.StatusTab_OnEnter);
            // 
            // groupBoxStatus
            // 
            this.groupBoxStatus.Controls.Add(this.groupBoxStatusLabel);
            this.groupBoxStatus.Controls.Add(this.groupBoxStatusLocked);
            this.groupBoxStatus.Controls.Add(this.groupBoxStatusSecured);
            this.groupBoxStatus.Controls.Add(this.groupBoxStatusOnHold);
            this.groupBoxStatus.Location = new System.Drawing.Point(6, 22);
            this.groupBoxStatus.Name = "groupBoxStatus";
            this.groupBoxStatus.Size = new System.Drawing.Size(315, 104);
            this.groupBoxStatus.TabIndex = 0;
            this.groupBoxStatus.TabStop = false;
            this.groupBoxStatus.Text = "Status";
            // 
            // groupBoxStatusLabel
            // 
            this.groupBoxStatusLabel.Location = new System.Drawing.Point(23, 23);
            this.groupBoxStatusLabel.Name = "groupBoxStatusLabel";
            this.groupBoxStatusLabel.Size = new System.Drawing.Size(278, 44);
            this.groupBoxStatusLabel.TabIndex = 0;
            this.groupBoxStatusLabel.Text = "Change the status of the selected fields. Only users with sufficient privilege ca" +
    "n lock and secure fields.";
            // 
            // groupBoxStatusLocked
            // 
            this.groupBoxStatusLocked.AutoSize = true;
            this.groupBoxStatusLocked.Location = new System.Drawing.Point(38, 71);
            this.groupBoxStatusLocked.Name = "groupBoxStatusLocked";
            this.groupBoxStatusLocked.Size = new System.Drawing.Size(62, 17);
            this.groupBoxStatusLocked.TabIndex = 1;
            this.groupBoxStatusLocked.Text = "Locked";
            this.groupBoxStatusLocked.Click += new System.EventHandler(this.groupBoxStatusLocked_Click);
            // 
            // groupBoxStatusSecured
            // 
            this.groupBoxStatusSecured.AutoSize = true;
            this.groupBoxStatusSecured.Location = new System.Drawing.Point(133, 71);
            this.groupBoxStatusSecured.Name = "groupBoxStatusSecured";
            this.groupBoxStatusSecured.Size = new System.Drawing.Size(66, 17);
            this.groupBoxStatusSecured.TabIndex = 2;
            this.groupBoxStatusSecured.Text = "Secured";
            this.groupBoxStatusSecured.Click += new System.EventHandler(this.groupBoxStatusSecured_Click);
            // 
            // groupBoxStatusOnHold
            // 
            this.groupBoxStatusOnHold.AutoSize = true;
            this.groupBoxStatusOnHold.Location = new System.Drawing.Point(220, 71);
            this.groupBoxStatusOnHold.Name = "groupBoxStatusOnHold";
            this.groupBoxStatusOnHold.Size = new System.Drawing.Size(65, 17);
            this.groupBoxStatusOnHold.TabIndex = 3;
            this.groupBoxStatusOnHold.Text = "On Hold";
            this.groupBoxStatusOnHold.Click += new System.EventHandler(this.groupBoxStatusOnHold_Click);
            // 
            // groupBoxAssociatedHold
            // 
            this.groupBoxAssociatedHold.Controls.Add(this.groupBoxonHoldLabel);
            this.groupBoxAssociatedHold.Location = new System.Drawing.Point(6, 130);
            this.groupBoxAssociatedHold.Name = "groupBoxAssociatedHold";
            this.groupBoxAssociatedHold.Size = new System.Drawing.Size(315, 91);
            this.groupBoxAssociatedHold.TabIndex = 1;
            this.groupBoxAssociatedHold.TabStop = false;
            this.groupBoxAssociatedHold.Text = "Associated Hold";
            // 
            // groupBoxonHoldLabel
            // 
            this.groupBoxonHoldLabel.Location = new System.Drawing.Point(21, 27);
            this.groupBoxonHoldLabel.Name = "groupBoxonHoldLabel";
            this.groupBoxonHoldLabel.Size = new System.Drawing.Size(279, 48);
            this.groupBoxonHoldLabel.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(203, 308);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(73, 24);
            this.button1.TabIndex = 1;
            this.button1.Text = "Ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(283, 308);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(68, 24);
            this.button2.TabIndex = 2;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // checkBoxApplyToAllSelectedFields
            // 
            this.checkBoxApplyToAllSelectedFields.AutoSize = true;
            this.checkBoxApplyToAllSelectedFields.Location = new System.Drawing.Point(10, 283);
            this.checkBoxApplyToAllSelectedFields.Name = "checkBoxApplyToAllSelectedFields";
            this.checkBoxApplyToAllSelectedFields.Size = new System.Drawing.Size(178, 17);
            this.checkBoxApplyToAllSelectedFields.TabIndex = 3;
            this.checkBoxApplyToAllSelectedFields.Text = "Apply status to all selected fields";
            this.checkBoxApplyToAllSelectedFields.UseVisualStyleBackColor = true;
            // 
            // PropertyDlgNonUniformSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 344);
            this.Controls.Add(this.checkBoxApplyToAllSelectedFields);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertyDlgNonUniformSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Properties";
            this.tabControl1.ResumeLayout(false);
            this.StatusTab.ResumeLayout(false);
            this.groupBoxStatus.ResumeLayout(false);
            this.groupBoxStatus.PerformLayout();
            this.groupBoxAssociatedHold.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }

    
}
