using System;

namespace Jallavik.Cms.Instrumentation
{
    /// <summary>
    /// Enum for log levels implemented in the Log class. 
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// The values 1 to 4 match TraceLevel Error to Verbose, and the comparisons rely on this.
        /// </summary>
        Error = 1,
        Warning = 2,
        Information = 3,
        Verbose = 4
    }
}
