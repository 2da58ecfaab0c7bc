/*
 * All update work runs inside the form's constructor, before the form is shown. Relative names
 * such as file.Name resolve against the current directory, so the scan, deletes and moves all
 * touch the same folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using System.IO;

namespace Launch
{
	#region Launch.cs

	public partial class Launch : Form
	{
		public Launch()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			try
			{
				InitializeComponent();
				string currentDirectory = System.IO.Directory.GetCurrentDirectory();
				DirectoryInfo dir = new DirectoryInfo(currentDirectory);
				dir.Attributes = FileAttributes.Normal;
				FileInfo[] files = dir.GetFiles("__*");
				foreach( FileInfo file in files )
				{
					File.SetAttributes(file.FullName, FileAttributes.Normal);
					// Remove(0, 2) strips the prefix, so __Mako.exe targets Mako.exe. Attributes
					// are reset first so that a read-only target can still be overwritten.
					if(File.Exists(file.Name.Remove(0, 2))) {
						File.SetAttributes(file.Name.Remove(0, 2), FileAttributes.Normal);
					}
					// The staged file is copied over the target before it is removed, so a failed
					// copy leaves the target as it was; it is ignored so the remaining staged files
					// are still processed.
					try {
						File.Copy(file.Name, file.Name.Remove(0, 2), true);
						File.Delete(file.Name);
					} catch (Exception) {}
				}
				if(File.Exists("sct.common.dlx")) {
					File.SetAttributes("sct.common.dlx", FileAttributes.Normal);
					File.Delete("sct.common.dlx");
				}
				if(File.Exists("sct.common.dll")) {
					File.SetAttributes("sct.common.dll", FileAttributes.Normal);
					File.Delete("sct.common.dll");
				}
				File.SetAttributes("Mako.exe", FileAttributes.Normal);
				System.Diagnostics.Process.Start("Mako.exe");
			}
			catch (Exception e)
			{
				// Any other exception skips every later step, so Mako.exe is not started.
				MessageBox.Show(e.Message);
			}

			this.Close();
		}
	}
	#endregion

}
