/*
 * Starts the desktop app as a single instance, acting on at most one switch in the first
 * command-line argument. The window with the app's title is looked up once, before anything else.
 * "/close" closes that window and exits, and "/autostart" exits unless Config has autostart
 * enabled. "/autologin" and "/otpauth" close a running window and store their arguments in Config.
 * A named mutex then decides the outcome: its owner runs MainForm, and any other launch asks the
 * existing window to restore itself and exits.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;

namespace CloudService
{
    static class Program
    {
        [DllImport("User32.Dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowW(string lpClassName, string lpWindowName);
        [DllImport("User32.Dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessageW(IntPtr HWND, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.Dll", CharSet = CharSet.Unicode)]
        public static extern bool SendMessageW(IntPtr HWND, uint msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.Dll")]
        public static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main()
        {
            string[] param = System.Environment.GetCommandLineArgs();
            bool autostart = false;
            bool close = false;
            bool autoLogin = false;
            bool otpAuth = false;

            // Only param[1] is read as a switch, and index 0 holds the executable path, so
            // "/autologin user otp" gives Length 4 and passes the > 3 check that guards param[2]
            // and param[3].
            if (param.Length > 1)
            {
                if (param[1].ToLower() == "/autostart")
                {
                    autostart = true;
                }
                if (param[1].ToLower() == "/close")
                {
                    close = true;
                }

                if (param[1].ToLower() == "/autologin" && param.Length > 3)
                {
                    autoLogin = true;
                }

                // Needs three values after the switch (Length > 4); a fourth value at index 5, the
                // card PIN, is optional.
                if (param[1].ToLower() == "/otpauth" && param.Length > 4)
                {
                    otpAuth = true;
                }
            }

            // Zero when no top-level window has this title; every branch below reuses this one
            // handle.
            IntPtr mainwindows = FindWindowW(null, "SimplySign Desktop");
            if (close)
            {
                if (mainwindows != IntPtr.Zero)
                {
                    SendMessageW(mainwindows, 0x10, IntPtr.Zero, IntPtr.Zero); // close
                }
                return;
            }

            // An autostart launch opens nothing unless Config reports autostart as enabled.
            if (autostart == true && Config.getAutostart() == false)
            {
                return;
            }

            if (autoLogin)
            {
                if (mainwindows != IntPtr.Zero)
                {
                    SendMessageW(mainwindows, 0x10, IntPtr.Zero, IntPtr.Zero); // close
                }

                // A short pause after asking the old window to close; the mutex wait below allows
                // for a longer shutdown.
                Thread.Sleep(100);

                Config.autoLogin = true;
                Config.autoLoginUser = param[2];
                Config.autoLoginOtp = param[3];
            }

            if (otpAuth)
            {
                if (mainwindows != IntPtr.Zero)
                {
                    SendMessageW(mainwindows, 0x10, IntPtr.Zero, IntPtr.Zero); // close
                }

                Thread.Sleep(100);

                Config.otpAuth = true;
                Config.otpAuthSeedFileName = param[2];
                Config.otpAuthConfigFileName = param[3];
                Config.otpAuthConfigCertName = param[4];

                if (param.Length > 5)
                {
                    Config.otpAuthCardPin = param[5];
                }
            }

            bool first;
            Mutex mutex;

            // With initiallyOwned true, first comes back true only when this process created the
            // mutex and so owns it; if creation throws, the launch ends with no window.
            try
            {
                mutex = new Mutex(true, "simplysign_desktop_mutex", out first);
            }
            catch (Exception)
            {
                return;
            }

            // A launch with credentials has just asked the running instance to close: it waits
            // for that instance to let the mutex go (up to 30 s, its logout's request timeout).
            if (!first && (autoLogin || otpAuth))
            {
                try
                {
                    first = mutex.WaitOne(ServerProtocol.HTTP_TIMEOUT);
                }
                catch (AbandonedMutexException)
                {
                    first = true;
                }
            }

            // Not the owner: it drops its mutex handle, posts the restore message to the running
            // window, and exits.
            if (!first)
            {
                mutex.Close();

                if (mainwindows != IntPtr.Zero)
                {
                    PostMessageW(mainwindows, 0x0411, IntPtr.Zero, IntPtr.Zero); //restore
                }

                return;
            }

            // SetProcessDPIAware exists only from Windows major version 6 onward, so older systems
            // skip the call.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                SetProcessDPIAware();
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until MainForm closes, so the mutex stays owned for the app's whole
            // lifetime and is released afterwards.
            Application.Run(new MainForm());

            mutex.Close();
        }
    }
}
