namespace QuanoDor.Controls.Win32
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    public enum WindowEvent
    {
        Show
    }

    public delegate void WindowChangeEventHandler(object sender, WindowChangeEventArgs e);

    public class WindowChangeEventArgs : EventArgs
    {
        private string title;
        private WindowEvent type;
        private bool isDialog;

        public WindowChangeEventArgs(string title, WindowEvent type, bool isDialog)
        {
            this.title = title;
            this.type = type;
            this.isDialog = isDialog;
        }

        public string Title
        {
            get { return title; }
        }

        public WindowEvent Type
        {
            get { return type; }
        }

        public bool IsDialog
        {
            get { return isDialog; }
        }
    }

    /// <summary>
    /// Watches this process's forms for one whose title starts with a given text. While watching,
    /// each such form that is showing raises WindowChange once. Win32 hooks don't run everywhere, so
    /// the open forms are looked at when watching starts and then on a Windows Forms timer.
    /// </summary>
    public class DetectPopupWindow
    {
        private string titleStart;
        private WindowEvent windowEvent;
        private Timer timer = new Timer();
        private ArrayList reported = new ArrayList();

        public event WindowChangeEventHandler WindowChange;

        public DetectPopupWindow(string titleStart, WindowEvent windowEvent)
        {
            this.titleStart = titleStart;
            this.windowEvent = windowEvent;
            timer.Interval = 100;
            timer.Tick += new EventHandler(timer_Tick);
        }

        public void StartWatching()
        {
            reported.Clear();
            timer.Start();
            CheckForms();
        }

        public void StopWatching()
        {
            timer.Stop();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            CheckForms();
        }

        private void CheckForms()
        {
            // A copy, since a handler may close forms
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                // A handler may stop the watch
                if (!timer.Enabled)
                {
                    return;
                }
                if (form.Visible && form.Text.StartsWith(titleStart) && !reported.Contains(form))
                {
                    reported.Add(form);
                    if (WindowChange != null)
                    {
                        bool isDialog = form.Modal || form.FormBorderStyle == FormBorderStyle.FixedDialog;
                        WindowChange(this, new WindowChangeEventArgs(form.Text, windowEvent, isDialog));
                    }
                }
            }
        }
    }

    public class Win32Api
    {
        /// <summary>
        /// Sends the key to the window that has the focus
        /// </summary>
        public static void SendKey(Keys key)
        {
            string name = key.ToString();
            if (key == Keys.Enter)
            {
                name = "{ENTER}";
            }
            else
            {
                name = name.Length == 1 ? name.ToLower() : "{" + name.ToUpper() + "}";
            }
            SendKeys.SendWait(name);
        }
    }
}
