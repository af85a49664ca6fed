/*
 * Raises Execute at most once per 24 hours. A WinForms timer ticks hourly, and the event fires
 * only once 24 hours have passed since construction or the last firing.
 */
using System;
using System.Windows.Forms;

namespace Solnoto
{
    internal class FileChecker
    {
        private const int TimeLapseInHoursBetweenChecks = 24;

        private DateTime lastCheck;
        private Timer timer;

        public event EventHandler Execute;

        public FileChecker()
        {
            this.lastCheck = DateTime.Now;
            this.timer = new Timer();
            this.timer.Enabled = true;
            this.timer.Interval = (int) TimeSpan.FromHours(1).TotalMilliseconds;
            this.timer.Tick += this.Timer_Tick;
            this.timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.Execute != null)
            {
                // Example: for an instance created at 09:00, this test first passes on the tick
                // near 09:00 the next day. With no subscriber, lastCheck is not advanced.
                if (this.lastCheck.AddHours(TimeLapseInHoursBetweenChecks) <= DateTime.Now)
                {
                    this.Execute(this, EventArgs.Empty);
                    this.lastCheck = DateTime.Now;
                }
            }
        }
    }
}
