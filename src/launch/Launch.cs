/*
 * Designer layout for the launcher: borderless, zero opacity and minimized, so it never appears
 * while the constructor works.
 */
#region Using

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Launch
{
	#region Launch partial

	public partial class Launch
	{
		private System.ComponentModel.IContainer components = null;
		
		#region Windows Forms Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// Launch
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 264);
			this.ForeColor = System.Drawing.Color.Transparent;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Launch";
			this.Opacity = 0;
			this.Text = "Launch";
			this.TransparencyKey = System.Drawing.Color.Transparent;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.ResumeLayout(false);
		}
		
		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is never assigned here, so only the base disposal takes effect.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
	
	#endregion
}
