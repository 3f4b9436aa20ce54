/*
 * Runs the tray application as a single instance. A named mutex created with initial ownership
 * tells whether this process is the first. A later process closes its handle, posts message 1041
 * to the window found by its title, and exits. The first process checks the autostart setting,
 * runs the main form, and then releases the mutex.
 */
using System;
using System.Windows.Forms;

using System.Runtime.InteropServices;

namespace cloudService
{
	static class Program
	{
		[DllImport("User32.Dll", CharSet = CharSet.Unicode)]
			public static extern IntPtr FindWindowW(string lpClassName, string lpWindowName);
		[DllImport("User32.Dll", CharSet = CharSet.Unicode)]
			public static extern bool PostMessageW(IntPtr HWND, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Точка входа главного приложения.
		/// </summary>
		[STAThread]
		static void Main()
		{
			bool instance;
			System.Threading.Mutex objMutex;
			try
			{
				objMutex = new System.Threading.Mutex(true, "simplysign_desktop_mutex", out instance);
			}
			catch(Exception)
			{
				return;
			}
			// instance comes back false when another process already created the mutex, so this
			// process exits here.
			if (!instance)
			{
				objMutex.Close();

				//restore tray
				IntPtr hWnd = FindWindowW(null, "SimplySign Desktop");
				if (hWnd != IntPtr.Zero)
				{
					PostMessageW(hWnd, 1041u, IntPtr.Zero, IntPtr.Zero);
				}
				return;
			}


			if (!Config.CheckAutostart()) return; //terminate if unwanted autostart detected

			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());

			objMutex.Close();
		}
	}
}
