/*
 * Runs the Windows Forms message loop on the single main window.
 */
using System;
using System.Windows.Forms;

namespace BehaviorTreeTool
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault( false );
			Application.Run( MainForm.GetInstance() );
		}
	}
}
