/*
 * Passes the base log the script file name with .log appended, so run.cs gives run.cs.log.
 */
using System;

using Sony.Vegas;

namespace QuanoDor.SoltaDor
{
    using CD = QuanoDor.Controls.Diags;

    public class VegasLog : CD.Log
    {
        const String LogFileSuffix = ".log";
        public VegasLog(String scriptFile) : base(scriptFile + LogFileSuffix) { }
    }
}
