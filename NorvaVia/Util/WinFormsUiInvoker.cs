/*
 * Runs an action on a WinForms form's UI thread when called from another thread, otherwise runs it
 * directly.
 */
using System;
using System.Windows.Forms;
using Milaren.Utilities.Util;

namespace Solnoto.Util
{
    internal sealed class WinFormsUiInvoker : IUiInvoker
    {
        private readonly Form uiForm;

        public WinFormsUiInvoker(Form uiForm)
        {
            this.uiForm = uiForm;
        }

        public void Invoke(Action action)
        {
            // A null form skips marshalling and runs the action on the calling thread.
            // Control.Invoke blocks until the UI thread has run the action.
            if (uiForm != null && uiForm.InvokeRequired)
            {
                uiForm.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
