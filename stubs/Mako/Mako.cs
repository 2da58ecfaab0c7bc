/*
 * Stand-in for Mako.exe, the game client that the Launch program starts. It only records that it
 * was started: one line with the time and its arguments in Mako.log beside itself.
 */
using System;
using System.IO;

namespace Mako
{
	static class Mako
	{
		static void Main(string[] args)
		{
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mako.log");
			File.AppendAllText(log, DateTime.Now.ToString("s") + " started " + string.Join(" ", args) + Environment.NewLine);
		}
	}
}
