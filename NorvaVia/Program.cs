using System;
using System.Windows.Forms;

namespace Solnoto
{
    internal static class Program
    {
        /// <summary>
        /// Set when the start gives up (Context could not start or refused), so the tray app does not run.
        /// </summary>
        internal static bool Out { get; set; }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (var context = new Context())
            {
                if (!Out)
                {
                    Application.Run(context);
                }
            }
        }
    }
}
