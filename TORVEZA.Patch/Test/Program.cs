/*
 * Starts the patch window, with automatic start and close taken from the /autostart and /autoclose
 * arguments. It sends unhandled exceptions from the UI thread, from other threads, and from
 * Application.Run itself to one handler. That handler writes a log file and shows an error box.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;

namespace TORVEZA.Patch.Test {
    static class Program {
        [STAThread]
        static void Main(string[] args) {
            bool autoStart = false;
            bool autoClose = false;
            // Matching is exact and case-sensitive; any other arguments are ignored.
            foreach(var arg in args) {
                if(arg.Equals("/autostart")) {
                    autoStart = true;
                }
                if(arg == "/autoclose") {
                    autoClose = true;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            // This must be called before any window is created. CatchException sends UI-thread
            // exceptions to the ThreadException handler above instead of ending the process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            try {
                Application.Run(new PatchForm(autoStart, autoClose));
            } catch(Exception ex) {
                HandleException(ex);
            }
        }

        private static void HandleException(Exception ex) {
            string message = ex.GetType().Name + " " + ex.Message;
            string path = Assembly.GetExecutingAssembly().Location;
            // The name is relative, so the file goes in the current working directory. It is named
            // from the assembly name and the 12-hour time without padding: at 15:07:09 it becomes
            // "Name.3.7.9.log". An existing file of the same name is overwritten.
            string LogFileName = string.Format("{0}.{1}.log", Path.GetFileNameWithoutExtension(path), DateTime.Now.ToString("h.m.s"));
            File.WriteAllLines(LogFileName, new string[] {message, ex.StackTrace});
            MessageBox.Show("An Error has occured, The log file \"" + LogFileName + "\" has been generated.", message, MessageBoxButtons.OK, MessageBoxIcon.Error);

        }

        /// <summary>
        /// This covers exceptions on threads other than the UI thread. After logging, the
        /// application is closed.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Exception ex = e.ExceptionObject as Exception;
            HandleException(ex);
            Application.Exit();
        }
        /// <summary>
        /// After logging a UI-thread exception, the application is closed rather than resumed.
        /// </summary>
        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
            Exception ex = e.Exception;
            HandleException(ex);
            Application.Exit();
        }

    }

}
