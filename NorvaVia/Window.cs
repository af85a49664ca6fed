using System.Windows.Forms;

namespace Solnoto
{
    /// <summary>
    /// The hidden window of the tray app: never shown, its handle lets other threads invoke on the UI thread.
    /// </summary>
    internal class Window : Form
    {
        public Window()
        {
            ShowInTaskbar = false;
            CreateHandle();
        }
    }
}
