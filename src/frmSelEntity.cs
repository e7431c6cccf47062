/*
 * A fixed dialog lists entities for a single choice. Clicking an item once reads that item's Tag
 * as an int into _selectedEntityID and closes the dialog with OK. Cancel or Escape closes it with
 * Cancel. This code adds no items, so every Tag must be a value Convert.ToInt32 accepts.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SolveRel.Client.Framework.Initiator
{
	public class frmSelEntity : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdCancel;
		internal System.Windows.Forms.ListView lstEntities;

        internal int _selectedEntityID;

		private System.ComponentModel.Container components = null;

		public frmSelEntity()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSelEntity));
            this.cmdCancel = new System.Windows.Forms.Button();
            this.lstEntities = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // cmdCancel
            // 
            this.cmdCancel.BackColor = System.Drawing.SystemColors.Control;
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cmdCancel.Location = new System.Drawing.Point(296, 344);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 7;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // lstEntities
            // 
            this.lstEntities.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lstEntities.Dock = System.Windows.Forms.DockStyle.Top;
            this.lstEntities.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lstEntities.HoverSelection = true;
            this.lstEntities.LabelWrap = false;
            this.lstEntities.Location = new System.Drawing.Point(0, 0);
            this.lstEntities.MultiSelect = false;
            this.lstEntities.Name = "lstEntities";
            this.lstEntities.Size = new System.Drawing.Size(382, 336);
            this.lstEntities.TabIndex = 8;
            this.lstEntities.UseCompatibleStateImageBehavior = false;
            this.lstEntities.View = System.Windows.Forms.View.List;
            this.lstEntities.ItemActivate += new System.EventHandler(this.lstEntities_ItemActivate);
            // 
            // frmSelEntity
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(382, 376);
            this.ControlBox = false;
            this.Controls.Add(this.lstEntities);
            this.Controls.Add(this.cmdCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSelEntity";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login Under";
            this.ResumeLayout(false);

		}
		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
            // Setting DialogResult before Close lets ShowDialog callers tell a cancel from a
            // selection.
            DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void lstEntities_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void lstEntities_ItemActivate(object sender, System.EventArgs e)
		{
			// One-click activation with MultiSelect off means exactly one item is selected here.
			_selectedEntityID = Convert.ToInt32(lstEntities.SelectedItems[0].Tag);
            DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
