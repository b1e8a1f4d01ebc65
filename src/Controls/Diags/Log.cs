namespace QuanoDor.Controls.Diags
{
    using System;
    using System.IO;

    /// <summary>
    /// A log file: each line written is appended to it with the time
    /// </summary>
    public class Log
    {
        private readonly string path;

        public Log(string path)
        {
            this.path = path;
        }

        public void WriteLine(string message)
        {
            lock (this)
            {
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }
    }
}
