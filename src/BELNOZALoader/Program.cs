using System;
using System.Windows.Forms;

namespace BELNOZALoader {
    static class Program {
        /// <summary>
        /// A file named on the command line, as the shell passes it for a registered .cbz file,
        /// is opened at once.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length > 0) {
                Application.Run(new MainWindow(args[0]));
            } else {
                Application.Run(new MainWindow());
            }
        }
    }
}
