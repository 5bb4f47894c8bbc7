using System.Drawing;

namespace System.Windows
{
    /// <summary>
    /// The program's thin wrapper over the Windows Forms tray icon.
    /// </summary>
    public class NotifyIcon : IDisposable
    {
        private readonly Forms.NotifyIcon notifyIcon;

        private NotifyIcon(Forms.NotifyIcon notifyIcon)
        {
            this.notifyIcon = notifyIcon;
        }

        public static NotifyIcon Create()
        {
            return new NotifyIcon(new Forms.NotifyIcon());
        }

        public Icon Icon
        {
            set { notifyIcon.Icon = value; }
        }

        public string Text
        {
            set { notifyIcon.Text = value; }
        }

        public bool Visible
        {
            set { notifyIcon.Visible = value; }
        }

        public event EventHandler Click
        {
            add { notifyIcon.Click += value; }
            remove { notifyIcon.Click -= value; }
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}
