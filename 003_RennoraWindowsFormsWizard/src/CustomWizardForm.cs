/*
 * Hosts a sequence of page forms in its top panel and steps through them with Back and Next
 * buttons. Pages are registered with AddPage and placed into the panel when the form loads, so
 * they need to be added before the wizard is shown. The current page is tracked by its index in
 * the pages list, which drives the button states. Next on the last page hides everything, calls
 * OnFinish and closes; Cancel closes without calling OnFinish.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace Rennora.Windows.Forms.Wizard
{
	/// <summary>
	/// A form that contains wizard pages
	/// </summary>
	public class CustomWizardForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel pagePnl;
		private System.Windows.Forms.Panel navPanel;
		protected System.Windows.Forms.Button backBtn;
		protected System.Windows.Forms.Button nextBtn;
		protected System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.GroupBox pseudoBvl;
		protected CustomWizardPageForm currentPage; 
		protected System.Collections.ArrayList pages = new System.Collections.ArrayList();
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CustomWizardForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pagePnl = new System.Windows.Forms.Panel();
			this.navPanel = new System.Windows.Forms.Panel();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.pseudoBvl = new System.Windows.Forms.GroupBox();
			this.nextBtn = new System.Windows.Forms.Button();
			this.backBtn = new System.Windows.Forms.Button();
			this.navPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pagePnl
			// 
			this.pagePnl.BackColor = System.Drawing.SystemColors.Control;
			this.pagePnl.Dock = System.Windows.Forms.DockStyle.Top;
			this.pagePnl.Location = new System.Drawing.Point(0, 0);
			this.pagePnl.Name = "pagePnl";
			this.pagePnl.Size = new System.Drawing.Size(491, 320);
			this.pagePnl.TabIndex = 0;
			// 
			// navPanel
			// 
			this.navPanel.BackColor = System.Drawing.SystemColors.Control;
			this.navPanel.Controls.Add(this.cancelBtn);
			this.navPanel.Controls.Add(this.pseudoBvl);
			this.navPanel.Controls.Add(this.nextBtn);
			this.navPanel.Controls.Add(this.backBtn);
			this.navPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.navPanel.Location = new System.Drawing.Point(0, 320);
			this.navPanel.Name = "navPanel";
			this.navPanel.Size = new System.Drawing.Size(491, 40);
			this.navPanel.TabIndex = 1;
			// 
			// cancelBtn
			// 
			this.cancelBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.cancelBtn.CausesValidation = false;
			this.cancelBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelBtn.Location = new System.Drawing.Point(408, 10);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.TabIndex = 4;
			this.cancelBtn.Text = "&Cancel";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// pseudoBvl
			// 
			this.pseudoBvl.Dock = System.Windows.Forms.DockStyle.Top;
			this.pseudoBvl.Location = new System.Drawing.Point(0, 0);
			this.pseudoBvl.Name = "pseudoBvl";
			this.pseudoBvl.Size = new System.Drawing.Size(491, 2);
			this.pseudoBvl.TabIndex = 3;
			this.pseudoBvl.TabStop = false;
			// 
			// nextBtn
			// 
			this.nextBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextBtn.Location = new System.Drawing.Point(248, 10);
			this.nextBtn.Name = "nextBtn";
			this.nextBtn.TabIndex = 1;
			this.nextBtn.Text = "&Next >>";
			this.nextBtn.Click += new System.EventHandler(this.nextBtn_Click);
			// 
			// backBtn
			// 
			this.backBtn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backBtn.Location = new System.Drawing.Point(168, 10);
			this.backBtn.Name = "backBtn";
			this.backBtn.TabIndex = 0;
			this.backBtn.Text = "<< &Back";
			this.backBtn.Click += new System.EventHandler(this.backBtn_Click);
			// 
			// CustomWizardForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(212)), ((System.Byte)(208)), ((System.Byte)(200)));
			this.ClientSize = new System.Drawing.Size(491, 360);
			this.ControlBox = false;
			this.Controls.Add(this.navPanel);
			this.Controls.Add(this.pagePnl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomWizardForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CustomWizardForm";
			this.Load += new System.EventHandler(this.CustomWizardFrm_Load);
			this.navPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		public void AddPage(CustomWizardPageForm page) {

			// Setting Wizard runs the page's OnAdded hook, so the page sees its wizard before it
			// joins the list.
			page.Wizard = this;
			pages.Add(page);

		}

		private void CustomWizardFrm_Load(object sender, System.EventArgs e) {
			// With zero pages both navigation buttons are disabled, leaving only Cancel, since
			// ShowPage would index into an empty list.
			if(pages.Count > 0) {
				pagePnl.Controls.Clear();
				for(int i = 0; i < pages.Count; i++) {
					pagePnl.Controls.Add((CustomWizardPageForm)pages[i]);
				}

				// currentPage is still null here, so ShowPage(true) selects pages[0].
				ShowPage(true);
			} else {
				backBtn.Enabled = false;
				nextBtn.Enabled = false;
			}
		} 

		protected bool IsFirstPage() {
			
			bool first = false;
			if(pages.IndexOf(currentPage) == 0)
				first = true;

			return first;
		}

		protected bool IsLastPage() {
			
			bool last = false;
			if(pages.IndexOf(currentPage) == pages.Count-1)
				last = true;

			return last;
		}

		/// <summary>
		/// Buttons are reset first and then adjusted for the new position. For example, with three
		/// pages, moving to index 2 relabels Next as Finish; with one page, index 0 is both first
		/// and last, so Back is disabled and Next reads Finish.
		/// </summary>
		protected void ShowPage(bool Next) {

			backBtn.Enabled = true;												  
			nextBtn.Text = "&Next >>";
			if(Next) {
				if(currentPage == null)
					currentPage = (CustomWizardPageForm)pages[0];
				else {
					currentPage.Hide();
					currentPage = (CustomWizardPageForm)pages[pages.IndexOf(currentPage)+1];
				}

				if(IsLastPage())
					nextBtn.Text = "&Finish";

				if(IsFirstPage())
					backBtn.Enabled = false;

				
			} else {
				// Stepping back depends on Back being disabled on the first page, because index 0
				// minus 1 would be out of range.
				currentPage.Hide();
				currentPage = (CustomWizardPageForm)pages[pages.IndexOf(currentPage)-1];

				if(IsFirstPage())
					backBtn.Enabled = false;

				
			}

			// Fill docking sizes the page to the page panel.
			currentPage.Dock = DockStyle.Fill;
			currentPage.Show();

		}

		private void nextBtn_Click(object sender, System.EventArgs e) {

			// On the last page the current page and the wizard are hidden before OnFinish runs,
			// and the form closes afterwards.
			if(IsLastPage()) {
				currentPage.Hide();
				this.Hide();
				OnFinish();
				Close();
			} else {
				ShowPage(true);
			}
		
		}

		/// <summary>
		/// Override to act on completion; it is called only from Next on the last page, not from
		/// Cancel.
		/// </summary>
		protected virtual void OnFinish() { }

		private void backBtn_Click(object sender, System.EventArgs e) {
		
			ShowPage(false);
		
		}

		private void cancelBtn_Click(object sender, System.EventArgs e) {
		
			Close();
		
		}
	}
}
