/*
 * The Content setter subscribes to the content's Changed event and refreshes at once.
 * Content_Changed then copies title, text, error colour and progress into the controls, moving to
 * the window's thread when raised elsewhere.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Milaren.Notifications
{
    /// <summary>
    /// A small borderless window in the lower right corner of the screen showing a NotificationContent.
    /// </summary>
    public class Notification : Form
    {
        private readonly Label titleLabel = new Label { Dock = DockStyle.Top, Height = 22, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label textLabel = new Label { Dock = DockStyle.Fill };
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Bottom, Height = 10 };
        private NotificationContent content;

        public Notification(string caption, NotificationContent content)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 110);
            Padding = new Padding(8);
            // The Fill label is added first so docking lays it out last, giving it only the space
            // the Top title and Bottom bar leave.
            Controls.Add(textLabel);
            Controls.Add(titleLabel);
            Controls.Add(progressBar);
            var area = Screen.PrimaryScreen.WorkingArea;
            // 10 pixels in from the working area's edges: a 1920x1040 working area gives x 1590
            // and y 920.
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            Content = content;
        }

        public NotificationContent Content
        {
            get => content;
            set
            {
                // Detaches from the previous content so its later changes no longer reach this
                // window; value must not be null.
                if (content != null)
                {
                    content.Changed -= Content_Changed;
                }
                content = value;
                content.Changed += Content_Changed;
                Content_Changed(content, EventArgs.Empty);
            }
        }

        private void Content_Changed(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(Content_Changed), sender, e);
                return;
            }
            titleLabel.Text = content.Title;
            titleLabel.ForeColor = content.Error ? Color.DarkRed : SystemColors.ControlText;
            textLabel.Text = content.Text;
            progressBar.Style = content.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
            // Clamped to the bar's default 0–100 range, which would otherwise throw: 150 shows as
            // 100, -5 as 0.
            progressBar.Value = Math.Max(0, Math.Min(100, content.Progress));
        }
    }
}
