namespace QuanoDor.Controls.Diags
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// Static trace helpers; everything goes through System.Diagnostics.Trace and its listeners
    /// </summary>
    public class Tracer
    {
        protected Tracer()
        {
        }

        /// <summary>
        /// Writes the name of the calling method on its way in
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Entering()
        {
            Trace.WriteLine("Entering " + CallerName());
        }

        /// <summary>
        /// Writes the name of the calling method on its way out
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Exiting()
        {
            Trace.WriteLine("Exiting " + CallerName());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CallerName()
        {
            // Frame 1 is Entering or Exiting, frame 2 the method that called it
            MethodBase method = new StackFrame(2).GetMethod();
            return method.DeclaringType.Name + "." + method.Name;
        }

        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void Warn(string message)
        {
            Trace.WriteLine("Warning: " + message);
        }

        /// <summary>
        /// Writes a failure line when the condition is false; the process goes on
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Trace.WriteLine("Assertion failed: " + message);
            }
        }

        /// <summary>
        /// Adds a listener that appends every trace message to the file at once
        /// </summary>
        public static void FileListener(string path)
        {
            Trace.Listeners.Add(new TextWriterTraceListener(path));
            Trace.AutoFlush = true;
        }

        /// <summary>
        /// Adds a listener that holds the trace messages and appends them to the file when closed
        /// </summary>
        public static void DelayedFileListener(string path)
        {
            Trace.Listeners.Add(new DelayedFileTraceListener(path));
        }

        private class DelayedFileTraceListener : TraceListener
        {
            private readonly string path;
            private readonly StringBuilder messages = new StringBuilder();

            public DelayedFileTraceListener(string path)
            {
                this.path = path;
            }

            public override void Write(string message)
            {
                messages.Append(message);
            }

            public override void WriteLine(string message)
            {
                messages.AppendLine(message);
            }

            public override void Close()
            {
                File.AppendAllText(path, messages.ToString());
                messages.Length = 0;
            }
        }
    }
}
