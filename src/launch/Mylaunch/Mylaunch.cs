/*
 * Launches a fixed-path installer, passing the serial glued directly onto "-r" with no space.
 */
using System;

namespace launch
{
	class Mylaunch
	{
		[STAThread]
		static void Main()
		{
		  // Any exception from starting the process is caught and ignored, so Main exits quietly.
		  try
		  {
			  var productSerial = "XX-0000-0000:placeholder";
			  System.Diagnostics.Process.Start(@"C:\Program Files\Online Services\AOLsetup.EXE", "-r"+productSerial);
		  }
		  catch(Exception)
		  {
		  }
		}
	}
}
