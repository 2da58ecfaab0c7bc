/*
 * Entry point of the launcher. The Launch constructor does all the update work and closes the
 * form itself, so there is no window left to run.
 */
using System;
using System.Windows.Forms;

namespace Launch
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			new Launch().Dispose();
		}
	}
}
