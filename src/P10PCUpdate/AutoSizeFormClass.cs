/*
 * Records the form's size and the bounds of each direct child control once, then on later calls
 * rescales every direct child by the ratio of the form's current width and height to the recorded
 * ones. controllInitializeSize must run before controlAutoSize, which otherwise returns without
 * change.
 */
namespace P10PCUpdate
{
	using System.Collections.Generic;
	using System.Windows.Forms;
	
	/// <summary>
	/// 控件自适应类
	/// </summary>
	public class AutoSizeFormClass
	{
		/// <summary> 
		/// 存储控件尺寸大小 
		/// </summary> 
		public struct controlRect
		{ 
			public int Left; 
			public int Top; 
			public int Width; 
			public int Height; 
		} 
		
		/// <summary>
		/// 存储控件尺寸大小 
		/// </summary>
		public List<controlRect> oldCtrl; 
		
		/// <summary>
		/// 记录窗体及控件的初始尺寸 
		/// </summary>
		/// <param name="mForm"></param>
		public void controllInitializeSize(Form mForm) 
		{ 
			// Entry 0 holds the form, and the entries from 1 on follow the order of
			// mForm.Controls.
			oldCtrl = new List<controlRect>(); 
			controlRect objNew; 
			objNew.Left = mForm.Left; 
			objNew.Top = mForm.Top; 
			objNew.Width = mForm.Width; 
			objNew.Height = mForm.Height; 
			oldCtrl.Add(objNew); 
			foreach (Control c in mForm.Controls) 
			{ 
				objNew.Left = c.Left; 
				objNew.Top = c.Top; 
				objNew.Width = c.Width; 
				objNew.Height = c.Height; 
				oldCtrl.Add(objNew); 
			} 
		} 
		
		/// <summary>
		/// 自动缩放控件大小 
		/// </summary>
		/// <param name="mForm"></param>
		public void controlAutoSize(Form mForm) 
		{ 
			if (mForm == null || oldCtrl == null) 
				return; 
			
			// For example, if the recorded width is 800 and the current width is 1200, wScale is
			// 1.5, so Left 100 becomes 150 and Width 75 becomes 112 after truncation.
			float wScale = (float)mForm.Width / oldCtrl[0].Width; 
			float hScale = (float)mForm.Height / oldCtrl[0].Height; 
			int Left, Top, Width, Height; 
			// Starts at 1 to skip the form's entry, so the controls must still match the recorded
			// ones in number and order.
			int i = 1; 
			foreach (Control c in mForm.Controls) 
			{ 
				Left = oldCtrl[i].Left; 
				Top = oldCtrl[i].Top; 
				Width = oldCtrl[i].Width; 
				Height = oldCtrl[i].Height; 
				c.Left = (int)(Left * wScale); 
				c.Top = (int)(Top * hScale); 
				c.Width = (int)(Width * wScale); 
				c.Height = (int)(Height * hScale); 
				
				i++; 
			} 
		} 
	}
}
