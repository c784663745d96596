/*
 * Starts the Windows Forms application, running MainWindow as the main form on an STA thread.
 */
using System;
using System.Windows.Forms;
using mash;
using System.Drawing.Imaging;

namespace mashie
{
	static class MainClass
	{
		[STAThread]
		static void Main ()
		{
			Application.EnableVisualStyles ();
			Application.SetCompatibleTextRenderingDefault (false);
			MainWindow window = new MainWindow ();
			Application.Run (window);
		}
	}
}
