using System;

namespace Milaren.Notifications
{
    /// <summary>
    /// What a notification shows: title, text and progress. Changed is raised on each change so a
    /// shown notification follows its content.
    /// </summary>
    public class NotificationContent
    {
        private string title;
        private string text;
        private int progress;
        private bool marquee;
        private bool error;

        public NotificationContent()
        {
        }

        public NotificationContent(string title, string text)
        {
            this.title = title;
            this.text = text;
        }

        public event EventHandler Changed;

        public string Title { get => title; set { title = value; OnChanged(); } }

        public string Text { get => text; set { text = value; OnChanged(); } }

        public int Progress { get => progress; set { progress = value; OnChanged(); } }

        public bool Marquee { get => marquee; set { marquee = value; OnChanged(); } }

        public bool Error { get => error; set { error = value; OnChanged(); } }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
