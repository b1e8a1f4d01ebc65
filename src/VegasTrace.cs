namespace QuanoDor.SoltaDor
{
    using System.Diagnostics;

    using QuanoDor.Controls.Diags;

    /// <summary>
    /// Provides access to trace switches and listeners used for VEGAS plugins
    /// Clients should set the switches via the app's .config file
    /// </summary>
    public class VegasTrace : QuanoDor.Controls.Diags.Tracer
    {
        /// <summary>
        /// The filetype suffix for the error trace file
        /// </summary>
        private const string TraceFileSuffix = ".trace";

        /// <summary>
        /// Initializes the VegasTrace class
        /// Note that constructor should never be called since this class
        /// is simply a collection of static methods
        /// </summary>
        protected VegasTrace()
        {
        }

        #region static methods

        /// <summary>
        /// Uses a FileLogTraceListener to log trace messages to the script file path with a .trace suffix
        /// </summary>
        /// <param name="ScriptFile">The path the vegas script file</param>
        /// <remarks>
        /// This should be called on the Initialize of the script.  This file
        /// stays open until the application ends.
        /// </remarks>
        [Conditional("TRACE")]
        public static void VegasFileListener(string ScriptFile)
        {
            // The trace file sits beside the script, so "C:\scripts\x.cs" logs to
            // "C:\scripts\x.cs.trace". Because of the Conditional attribute, calls to this method
            // are dropped from builds without TRACE defined, and no listener is attached there.
            FileListener(ScriptFile + TraceFileSuffix);
        }

        /// <summary>
        /// Uses a DelayFileLogTraceListener to log trace messages to the script file path with a .trace suffix
        /// </summary>
        /// <param name="ScriptFile">The path the vegas script file</param>
        /// <remarks>
        /// This should be called on the Initialize of the script.  This object
        /// waits until the close method is called before writing to the file.
        /// </remarks>
        [Conditional("TRACE")]
        public static void VegasDelayedFileListener(string ScriptFile)
        {
            // Uses the same path rule as VegasFileListener, so only one of the two should target a
            // given script, or both would write the same file.
            QuanoDor.Controls.Diags.Tracer.DelayedFileListener(ScriptFile + TraceFileSuffix);
        }
        #endregion
    }
}
