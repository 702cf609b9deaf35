/*
 * A single wizard page: a borderless, non-top-level form with a white header holding a title,
 * description and image, which the wizard docks into its page panel. Subclasses react through
 * three hooks. Assigning Wizard fires OnAdded, and Visible changes fire OnShow or OnHide.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Rennora.Windows.Forms.Wizard
{
	/// <summary>
	/// A wizard page that is contained within a wizard.
	/// </summary>
	public class CustomWizardPageForm : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Panel topPnl;
		protected System.Windows.Forms.PictureBox pageImg;
		protected System.Windows.Forms.Label titleLbl;
		protected System.Windows.Forms.Label descriptionLbl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public System.Windows.Forms.Panel topStripPanel;
		private CustomWizardForm wizard;

		/// <summary>
		/// The wizard form this page is contained in
		/// </summary>
		public CustomWizardForm Wizard 
		{
			get {return GetWizard();}	
			set {SetWizard(value);}
		}

		public CustomWizardPageForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// A form must not be top-level to be added to another control's Controls collection,
			// as the wizard does with its page panel.
			TopLevel = false;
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CustomWizardPageForm));
			this.topPnl = new System.Windows.Forms.Panel();
			this.topStripPanel = new System.Windows.Forms.Panel();
			this.descriptionLbl = new System.Windows.Forms.Label();
			this.titleLbl = new System.Windows.Forms.Label();
			this.pageImg = new System.Windows.Forms.PictureBox();
			this.topPnl.SuspendLayout();
			this.SuspendLayout();
			// 
			// topPnl
			// 
			this.topPnl.BackColor = System.Drawing.Color.White;
			this.topPnl.Controls.Add(this.topStripPanel);
			this.topPnl.Controls.Add(this.descriptionLbl);
			this.topPnl.Controls.Add(this.titleLbl);
			this.topPnl.Controls.Add(this.pageImg);
			this.topPnl.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPnl.Location = new System.Drawing.Point(0, 0);
			this.topPnl.Name = "topPnl";
			this.topPnl.Size = new System.Drawing.Size(491, 65);
			this.topPnl.TabIndex = 0;
			// 
			// topStripPanel
			// 
			this.topStripPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.topStripPanel.Location = new System.Drawing.Point(0, 61);
			this.topStripPanel.Name = "topStripPanel";
			this.topStripPanel.Size = new System.Drawing.Size(491, 4);
			this.topStripPanel.TabIndex = 3;
			// 
			// descriptionLbl
			// 
			this.descriptionLbl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.descriptionLbl.BackColor = System.Drawing.Color.Transparent;
			this.descriptionLbl.Location = new System.Drawing.Point(32, 24);
			this.descriptionLbl.Name = "descriptionLbl";
			this.descriptionLbl.Size = new System.Drawing.Size(379, 32);
			this.descriptionLbl.TabIndex = 2;
			this.descriptionLbl.Text = "descriptionLbl";
			// 
			// titleLbl
			// 
			this.titleLbl.AutoSize = true;
			this.titleLbl.BackColor = System.Drawing.Color.Transparent;
			this.titleLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLbl.Location = new System.Drawing.Point(16, 8);
			this.titleLbl.Name = "titleLbl";
			this.titleLbl.Size = new System.Drawing.Size(39, 16);
			this.titleLbl.TabIndex = 1;
			this.titleLbl.Text = "titleLbl";
			// 
			// pageImg
			// 
			this.pageImg.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pageImg.BackColor = System.Drawing.Color.White;
			this.pageImg.Image = ((System.Drawing.Image)(resources.GetObject("pageImg.Image")));
			this.pageImg.Location = new System.Drawing.Point(435, 8);
			this.pageImg.Name = "pageImg";
			this.pageImg.Size = new System.Drawing.Size(48, 48);
			this.pageImg.TabIndex = 0;
			this.pageImg.TabStop = false;
			// 
			// CustomWizardPageForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(491, 320);
			this.ControlBox = false;
			this.Controls.Add(this.topPnl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomWizardPageForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "CustomWizardPageFrm";
			this.VisibleChanged += new System.EventHandler(this.CustomWizardPageForm_VisibleChanged);
			this.topPnl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// With a background image, the whole area is first cleared to BackColor. The image is then
		/// drawn once at its own size at (4, 69), just below the 65-pixel header, instead of using
		/// the base painting.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Graphics - clear - _this_ form's BackColor
			if(this.BackgroundImage != null)
			{
				e.Graphics.Clear(this.BackColor);
				e.Graphics.DrawImage(this.BackgroundImage, 4, 69, this.BackgroundImage.Width, this.BackgroundImage.Height);
			}
			else
				base.OnPaintBackground (e);
		}

		/// <summary>
		/// Occurs when the form is about to be displayed
		/// </summary>
		protected virtual void OnShow() { }

		/// <summary>
		/// Occurs when the form is hidden.
		/// </summary>
		protected virtual void OnHide() { }

		/// <summary>
		/// The wizard's Show and Hide calls change Visible, so each navigation step fires OnHide on
		/// the old page and OnShow on the new one.
		/// </summary>
		private void CustomWizardPageForm_VisibleChanged(object sender, System.EventArgs e) {
			if(Visible)
				OnShow();
			else
				OnHide();
				
		}

		protected void SetWizard(CustomWizardForm wizardForm) {
			// The field is stored before OnAdded runs, so overrides can already read Wizard.
			wizard = wizardForm;
			OnAdded();
		}

		protected CustomWizardForm GetWizard() {
			return wizard;
		}

		/// <summary>
		/// Occurs when the form has been added to the wizard
		/// </summary>
		protected virtual void OnAdded() { }
	}
}
