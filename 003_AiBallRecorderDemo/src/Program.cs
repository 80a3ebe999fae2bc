/*
 * Runs AiBallDemoForm on an STA thread until its window closes.
 */
using System;
using System.Windows.Forms;

namespace AiBallRecorderDemo
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new AiBallDemoForm());
		}
	}
}
