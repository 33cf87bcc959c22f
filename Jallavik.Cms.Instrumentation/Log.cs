using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Data.Common;
using System.Threading;
using System.Text;
using System.Reflection;

namespace Jallavik.Cms.Instrumentation
{
    /// <summary>
    /// Log Wrapper class.
    /// </summary>
    /// <example>
    /// Writing an error:
    /// <code>
    /// Log.WriteMessage("This is my message");
    /// </code>
    /// </example>
    public sealed class Log
    {
        private const string LOG_LEVEL_SWITCH = "LogLevel";
        private const string LOG_LEVEL_DESC = "Logging Level";
        // Created by the type initializer, which runs once even when two threads log first at once.
        private static Log _instance = new Log();
        private Log()
        {
            // The switch level is read from the "LogLevel" switch in the application
            // configuration.
            logLevelSwitch = new TraceSwitch(LOG_LEVEL_SWITCH, LOG_LEVEL_DESC);
            threadSafeMethodStacks = new Dictionary<int, Stack<StackTimerInfo>>();
        }
        #region Fields

        private TraceSwitch logLevelSwitch;
        /// <summary>
        /// Maps a managed thread id to that thread's stack of open traced methods.
        /// </summary>
        private Dictionary<int, Stack<StackTimerInfo>> threadSafeMethodStacks;

        #endregion

        #region Properties

        // Only one log instance...
        private static Log logInstance
        {
            // All static methods share this single instance, created when the class is first used.
            get
            {
                if (_instance == null)
                {
                    _instance = new Log();
                }
                return _instance;
            }
        }

        #endregion

        #region Write Messages

        /// <summary>  
        /// Submits log data to be handled based on ConfigurationSet information.  
        /// Uses the default category as configured by the configuration set.
        /// </summary>
        /// <param name="message">Message string being logged.</param>
        public static void WriteMessage(string message, LogLevel level)
        {
            if (logInstance.ShouldLog(level))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, level, null));
            }
        }

        /// <summary>  
        /// Submits log data to be handled based on ConfigurationSet information.  
        /// Uses the default category as configured by the configuration set.
        /// </summary>
        /// <param name="ex">Exception being logged.</param>
        public static void WriteMessage(Exception ex, LogLevel level)
        {
            if (logInstance.ShouldLog(level))
            {
                // ex.ToString() includes the exception type and the stack trace. A null ex throws
                // NullReferenceException.
                logInstance.BaseWrite(logInstance.BuildLogEntry(ex.ToString(), level, null));
            }
        }

        /// <summary>  
        /// Submits log data to be handled based on ConfigurationSet information.  
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="message">Message string being logged.</param>
        /// <param name="categories">List of categories configured in the app configuration.section 
        /// Only applicable with the Console or Event Log logging.</param>
        public static void WriteMessage(string message, LogLevel level, IEnumerable<string> categories)
        {
            if (logInstance.ShouldLog(level))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, level, categories));
            }
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// A single category is used.
        /// </summary>
        /// <param name="message">Message to be logged</param>
        /// <param name="category">Category of the information being logged</param>
        public static void WriteMessage(string message, string category)
        {
            WriteMessage(message, category, new Dictionary<string, object>());
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// A single category is used.
        /// </summary>
        /// <param name="message">Message to be logged</param>
        /// <param name="category">Category of the information being logged</param>
        /// <param name="extendedProperties">Additional properties needed by the current method.</param>
        public static void WriteMessage(string message, string category, Dictionary<string, object> extendedProperties)
        {
            // A null or empty category is dropped silently, and nothing is written.
            if (String.IsNullOrEmpty(category))
            {
                return;
            }

            WriteMessage(message, new string[] { category }, extendedProperties);
        }       
        
        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="message">Message to be logged</param>
        /// <param name="category">Categories of the information being logged</param>
        public static void WriteMessage(string message, IEnumerable<string> categories)
        {
            WriteMessage(message, categories, new Dictionary<string, object>());
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="message">Message to be logged</param>
        /// <param name="category">Categories of the information being logged</param>
        /// <param name="extendedProperties">Additional properties needed by the current method.</param>
        public static void WriteMessage(string message, IEnumerable<string> categories, Dictionary<string, object> extendedProperties)
        {
            // A null category list returns without logging. An empty list still logs, with only
            // the level category.
            if (categories == null)
            {
                return;
            }

            // This path does not check ShouldLog. It always writes at Verbose severity, whatever
            // the switch says.
            logInstance.BaseWrite(logInstance.BuildLogEntry(message, LogLevel.Verbose, categories, extendedProperties));
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// </summary>
        /// <param name="entry">Log entry being written to the application log.</param>
        public static void WriteMessage(LogEntry entry)
        {
            // The entry is written as given, with no level check.
            logInstance.BaseWrite(entry);
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// </summary>
        /// <param name="entry">Log entry being written to the application log.</param>
        /// <param name="level">Severity level of the log entry.</param>
        public static void WriteMessage(LogEntry entry, LogLevel level)
        {
            if (logInstance.ShouldLog(level))
            {
                logInstance.BaseWrite(entry);
            }
        }

        #endregion

        #region Write Errors

        /// <summary>  
        /// Writes to a log if the LogLevel set in the application configuration file
        /// is greater than or equal to this message type.
        /// </summary>
        /// <param name="message">Message string being logged.</param>
        public static void WriteError(string message)
        {
            if (logInstance.ShouldLog(LogLevel.Error))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, LogLevel.Error, null));
            }
        }

        /// <summary>  
        /// Writes to a log if the LogLevel set in the application configuration file
        /// is greater than or equal to this message type.
        /// </summary>
        /// <param name="ex">Exception to be logged.</param>
        public static void WriteError(Exception ex)
        {
            if (logInstance.ShouldLog(LogLevel.Error))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(ex.ToString(), LogLevel.Error, null));
            }
        }

        /// <summary>
        /// Writes to a log if the LogLevel set in the application configuration file
        /// is greater than or equal to this message type.
        /// </summary>
        /// <param name="message"></param>
        public static void WriteWarning(string message)
        {
            if (logInstance.ShouldLog(LogLevel.Warning))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, LogLevel.Warning, null));
            }
        }

        /// <summary>
        /// Writes to a log if the LogLevel set in the application configuration file
        /// is greater than or equal to this message type.
        /// </summary>
        /// <param name="message"></param>
        public static void WriteInfo(string message)
        {
            if (logInstance.ShouldLog(LogLevel.Information))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, LogLevel.Information, null));
            }
        }

        /// <summary>
        /// Writes to a log if the LogLevel set in the application configuration file
        /// is greater than or equal to this message type.
        /// </summary>
        /// <param name="message"></param>
        public static void WriteVerbose(string message)
        {
            if (logInstance.ShouldLog(LogLevel.Verbose))
            {
                logInstance.BaseWrite(logInstance.BuildLogEntry(message, LogLevel.Verbose, null));
            }
        }

        /// <summary>  
        /// Submits log data to be handled based on ConfigurationSet information.  
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="ex">Exception being logged.</param>
        /// <param name="categories">List of categories configured in the app configuration.section 
        /// Only applicable with the Console or Event Log logging.</param>
        public static void WriteMessage(Exception ex, LogLevel level, IEnumerable<string> categories)
        {
            if (logInstance.ShouldLog(level))
            {
                // Only ex.Message is logged here, unlike the other exception overloads, which log
                // ex.ToString() with the stack trace.
                logInstance.BaseWrite(logInstance.BuildLogEntry(ex.Message, level, categories));
            }
        }

        #endregion

        #region Tracing

        /// <summary>
        /// Logging at the Trace Level. This details the functions entering and exiting with timing information
        /// </summary>
        public static void WriteStartMethod()
        {
            // LogLevel values 1 to 4 line up with TraceLevel Error to Verbose, so the two enums
            // can be compared as integers. Tracing runs only when the switch is at Verbose (4).
            if (((int)logInstance.logLevelSwitch.Level >= (int)LogLevel.Verbose))
            {
                string stackInfo = logInstance.GetCallingMethodInfo();
                // Each thread keeps its own stack, keyed by ManagedThreadId. The lock guards the
                // shared dictionary, not the stacks themselves.
                lock (objToLockThread)
                {
                    //the first time this class is being called for a particular thread
                    if (!logInstance.threadSafeMethodStacks.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        //create a new stack for the calling thread then add the StartTime and Prototype information
                        Stack<StackTimerInfo> StackItem = new Stack<StackTimerInfo>();
                        StackItem.Push(new StackTimerInfo(stackInfo));
                        logInstance.threadSafeMethodStacks.Add(Thread.CurrentThread.ManagedThreadId, StackItem);
                    }
                    else
                    {
                        //stack was not empty so push a new one onto the stack for the start time and prototype
                        logInstance.threadSafeMethodStacks[Thread.CurrentThread.ManagedThreadId].Push(new StackTimerInfo(stackInfo));
                    }
                } // end of lock

                // The entry message and the "Tracing" category are written outside the lock. Only
                // the stack update is serialized.
                logInstance.BaseWrite(logInstance.BuildLogEntry(string.Format("Enter Method: {0}", stackInfo), LogLevel.Verbose, new string[] { "Tracing" }));
            }
        }


        /// <summary>
        /// Logs the end of a method, called in the finally block
        /// </summary>
        public static void WriteEndMethod()
        {
            if (((int)logInstance.logLevelSwitch.Level >= (int)LogLevel.Verbose))
            {
                string sMsg = string.Empty;
                string stackInfo = logInstance.GetCallingMethodInfo();
                // The lookup below reads the shared dictionary too, so it runs under the lock, while
                // another thread may be adding its own stack.
                lock (objToLockThread)
                {
                //this should be true as it should be found on the stack after being placed by WriteStartMethod
                if (logInstance.threadSafeMethodStacks.ContainsKey(Thread.CurrentThread.ManagedThreadId) && (logInstance.threadSafeMethodStacks[Thread.CurrentThread.ManagedThreadId].Count > 0))
                {
                    {
                        //Get the stack item and verify it's the correct one
                        StackTimerInfo stackData = logInstance.threadSafeMethodStacks[Thread.CurrentThread.ManagedThreadId].Peek();
                        // Only the top of this thread's stack is checked. The prototype comparison
                        // ignores case. On a mismatch nothing is popped, so the stack stays as it
                        // was for a later matching exit.
                        if ((stackData.MethodPrototype.ToLower() == stackInfo.ToLower()) &&
                            (stackData.ThreadId == Thread.CurrentThread.ManagedThreadId))
                        {
                            //we got the stack we are looking for so report
                            //the time and stop tracking
                            sMsg = string.Format("Exit Method: {0} - Elapsed time (h:m:s:ms): {1}:{2}:{3}:{4}",
                                                                                                stackInfo,
                                                                                                stackData.ElapsedTime.Hours,
                                                                                                stackData.ElapsedTime.Minutes,
                                                                                                stackData.ElapsedTime.Seconds,
                                                                                                stackData.ElapsedTime.Milliseconds);

                            // Popping only after a match keeps Enter and Exit calls paired. Nested
                            // calls unwind in LIFO order, for example A enters, B enters, B exits,
                            // A exits.
                            logInstance.threadSafeMethodStacks[Thread.CurrentThread.ManagedThreadId].Pop(); //remove the top element
                            // Once the outermost traced method exits, the thread's stack is empty
                            // and its dictionary entry is removed. This keeps the dictionary from
                            // growing with finished threads.
                            if (logInstance.threadSafeMethodStacks[Thread.CurrentThread.ManagedThreadId].Count == 0)
                            {
                                //this is the outer most method so remove the stack for this thread
                                logInstance.threadSafeMethodStacks.Remove(Thread.CurrentThread.ManagedThreadId);
                            }
                        }
                        else
                        {
                            sMsg = string.Format("Exit Method: {0} - no timer info available method stack missing exit or enter",
                                                     stackInfo);
                        }
                    }
                }
                else
                {
                    // Reached when WriteStartMethod never ran for this thread, or its stack was
                    // already emptied.
                    sMsg = string.Format("Exit Method: {0} - no timer info available method stack empty",
                                                     stackInfo);
                }
                } // END of LOCK


                logInstance.BaseWrite(logInstance.BuildLogEntry(sMsg, LogLevel.Verbose, new string[] { "Tracing" }));

            }
        }

        #endregion

        #region Private Methods

        /// <summary>  
        /// Submits log data to be handled based on ConfigurationSet information.  
        /// </summary>
        /// <param name="entry">LogEntry to be written.</param>
        private void BaseWrite(LogEntry logEntry)
        {
            Logger.Write(logEntry);
        }


        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="message">Message string being logged.</param>
        /// <param name="categories">List of categories configured in the app config.
        /// Only applicable with the Console or Event Log logging.</param>
        private LogEntry BuildLogEntry(string message, LogLevel level, IEnumerable<string> categories)
        {
            return this.BuildLogEntry(message, level, categories, new Dictionary<string, object>());
        }

        /// <summary>
        /// Submits log data to be handled based on ConfigurationSet information
        /// Uses the passed-in categories rather than the default category specified
        /// in the configuration set.
        /// </summary>
        /// <param name="message">Message string being logged.</param>
        /// <param name="categories">List of categories configured in the app config.
        /// Only applicable with the Console or Event Log logging.</param>
        /// <param name="extendedProperties">Additional properties needed by the current method.</param>
        private LogEntry BuildLogEntry(string message, LogLevel level, IEnumerable<string> categories, Dictionary<string, object> extendedProperties)
        {
            LogEntry logEntry = new LogEntry();
            logEntry.Message = message;
            // The dictionary is used by reference, not copied.
            logEntry.ExtendedProperties = extendedProperties;

            // The level name is always the first category, for example "Warning", followed by any
            // passed-in categories.
            logEntry.Categories.Clear(); // clear all existing categories if exist.
            logEntry.Categories.Add(level.ToString()); // add category for this entry.
            
            // Populate with passed-in categories.
            if (categories != null)
            {
                // Duplicates are not removed. A passed-in category equal to the level name is
                // added a second time.
                foreach (string category in categories)
                {
                    logEntry.Categories.Add(category);
                }
            }

            // set emum type value of TraceEventType based on user passed-in value
            switch (level)
            {
                case LogLevel.Verbose:
                    logEntry.Severity = TraceEventType.Verbose;
                    break;
                case LogLevel.Information:
                    logEntry.Severity = TraceEventType.Information;
                    break;
                case LogLevel.Warning:
                    logEntry.Severity = TraceEventType.Warning;
                    break;
                case LogLevel.Error:
                    logEntry.Severity = TraceEventType.Error;
                    break;
                // Unknown levels map to Error severity, matching ConvertToTraceLevel.
                default:
                    logEntry.Severity = TraceEventType.Error;
                    break;
            }
            return logEntry;
        }

        /// <summary>
        /// Returns the method prototype of the method which called the current method
        /// </summary>
        /// <returns>A string contianing the method prototype</returns>
        private string GetCallingMethodInfo()
        {
            StringBuilder sbRtn = new StringBuilder();

            StackTrace objStackTrace = new StackTrace();
            StackFrame[] aryStackFrame = objStackTrace.GetFrames();

            // Frames are scanned from the innermost outward. The first frame not declared by Log
            // is taken as the caller, so the Log helpers themselves are skipped.
            for (int i = 0; i < aryStackFrame.Length; i++)
            {
                System.Reflection.MethodBase objMethodBase = aryStackFrame[i].GetMethod();
                ParameterInfo[] parInfo = objMethodBase.GetParameters();
                if (objMethodBase.DeclaringType != this.GetType())
                {
                    //record who called the current method here
                    sbRtn.Append(objMethodBase.DeclaringType.Name);
                    sbRtn.Append("::");
                    sbRtn.Append(objMethodBase.Name);
                    sbRtn.Append("(");
                    //Record the input parameters
                    int intCount = 1;
                    // Builds a prototype such as "OrderService::Save(Int32 id, String name)". The
                    // same text must come out for Enter and Exit, because WriteEndMethod matches
                    // on it.
                    foreach (ParameterInfo item in parInfo)
                    {
                        sbRtn.Append((item.ParameterType.IsByRef && !item.IsOut) ? "ref " : "");
                        sbRtn.Append((item.IsOut) ? "out " : "");

                        sbRtn.Append(item.ParameterType.Name);
                        sbRtn.Append(" ");
                        sbRtn.Append(item.Name);
                        // Stops after the last parameter, so no trailing ", " is written. For 2
                        // parameters the separator is appended only once.
                        if (parInfo.Length <= intCount) { break; }
                        else
                        {
                            sbRtn.Append(", ");
                        }
                        intCount += 1;
                    }
                    sbRtn.Append(")");
                    // Only the nearest outside caller is recorded.
                    break;
                }
            }
            return sbRtn.ToString();
        }

        /// <summary>
        /// Does our logging trace switch allow this log to happen.
        /// Convert Jallavik to TraceLevel then compare the values.
        /// </summary>
        /// <param name="level">Jallavik LogLevel we are checking on.</param>
        /// <returns>Bool, which is true if we pass the log.</returns>
        private bool ShouldLog(LogLevel level)
        {
            // Default to False
            bool shouldLog = false;

            // A switch set to Off blocks every level, including Error.
            if (logInstance.logLevelSwitch.Level != TraceLevel.Off)
            {
                // Convert Jallavik LogLevel to TraceLevel so we can compare.
                TraceLevel messageLevel = ConvertToTraceLevel(level);

                // First convert the level values to Integers.
                // Messages will always go through if they are less than or equal
                // to the current log level.
                if (Convert.ToInt32(logInstance.logLevelSwitch.Level) >= Convert.ToInt32(messageLevel))
                {
                    shouldLog = true;
                }
            }
            return shouldLog;
        }

        /// <summary>
        /// Converts our custom build wrapper log level to the Microsoft equivalent.
        /// The Microsoft log levels are used in the trace switch.
        /// </summary>
        /// <param name="level">The Jallavik wrapper log level to convert.</param>
        /// <returns>Microsoft log trace level.</returns>
        private TraceLevel ConvertToTraceLevel(LogLevel level)
        {
            TraceLevel returnTraceLevel;
            if (level == LogLevel.Verbose)
            {
                returnTraceLevel = TraceLevel.Verbose;
            }
            else if (level == LogLevel.Information)
            {
                returnTraceLevel = TraceLevel.Info;
            }
            else if (level == LogLevel.Warning)
            {
                returnTraceLevel = TraceLevel.Warning;
            }
            else // Default to error
            {
                returnTraceLevel = TraceLevel.Error;
            }
            return returnTraceLevel;
        }

        /// <summary>
        /// Converts our LogLevel to a list of the equivalent log categories.
        /// This is used to help the removal of the logLevel switch from the configset.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        private List<string> GetCategoriesFromLevel(LogLevel level)
        {
            // The capacity is only a size hint taken from the enum value. Error (1) still holds 4
            // names because the list grows as needed.
            List<string> listCategories = new List<string>(Convert.ToInt32(level));
            // A lower enum value means a more severe level, and the list holds that level plus
            // every less severe one. For Warning the list is Warning, Information, Verbose.
            if (level == LogLevel.Error)
            {
                listCategories.Add(LogLevel.Error.ToString());
                listCategories.Add(LogLevel.Warning.ToString());
                listCategories.Add(LogLevel.Information.ToString());
                listCategories.Add(LogLevel.Verbose.ToString());
            }
            else if (level == LogLevel.Warning)
            {
                listCategories.Add(LogLevel.Warning.ToString());
                listCategories.Add(LogLevel.Information.ToString());
                listCategories.Add(LogLevel.Verbose.ToString());
            }
            else if (level == LogLevel.Information)
            {
                listCategories.Add(LogLevel.Information.ToString());
                listCategories.Add(LogLevel.Verbose.ToString());
            }
            else if (level == LogLevel.Verbose)
            {
                listCategories.Add(LogLevel.Verbose.ToString());
            }

            return listCategories;
        }

        #endregion

        #region Private fields
        /// <summary>
        /// Static lock shared by WriteStartMethod and WriteEndMethod.
        /// </summary>
        private static object objToLockThread = new object();

        #endregion

    } // END CLASS DEFINITION Log

    #region Supporting Classes

    // Used by Log to store the start point
    // of methods being called and having their total
    // execution time monitored
    internal class StackTimerInfo
    {
        private DateTime dtStartTime;
        private string sPrototype;
        private int nThreadID;

        internal StackTimerInfo(string MethodPrototype)
        {
            // The start time uses local DateTime.Now, so elapsed time is measured in wall-clock
            // ticks.
            dtStartTime = DateTime.Now;
            sPrototype = MethodPrototype;
            nThreadID = Thread.CurrentThread.ManagedThreadId;
        }
        internal TimeSpan ElapsedTime
        {
            get 
            {
                // Ticks are 100 ns units. A difference of 15,000,000 ticks is 1.5 seconds.
                return new TimeSpan(DateTime.Now.Ticks - dtStartTime.Ticks); 
            }
        }
        internal DateTime StartTime
        {
            get { return dtStartTime; }
        }
        internal string MethodPrototype 
        {
            get { return sPrototype; }
        }
        internal int ThreadId
        {
            get { return nThreadID; }
        }
        /// <summary>
        /// The hash comes from the base object, not from the fields compared in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        //These are used to do a comparison of two entries based on the thread they are in
        //have the same StartTime and have the same Method string which are all needed for a match
        public override bool Equals(object obj)
        {
            // Two entries match only when the start time, the prototype (ignoring case) and the
            // thread id all agree.
            return (((this.dtStartTime == ((StackTimerInfo)obj).StartTime) &&
                     (this.sPrototype.ToLower() == ((StackTimerInfo)obj).MethodPrototype.ToLower()) &&
                     (this.nThreadID == ((StackTimerInfo)obj).ThreadId)));
        }

        public static bool operator==(StackTimerInfo left, StackTimerInfo right)
        {
            return (((left.dtStartTime == right.dtStartTime) &&
                     (left.sPrototype.ToLower() == right.sPrototype.ToLower()) &&
                     (left.nThreadID == right.nThreadID)));
        }
        public static bool operator!=(StackTimerInfo left, StackTimerInfo right)
        {
            return (((left.dtStartTime != right.dtStartTime) ||
                     (left.sPrototype.ToLower() != right.sPrototype.ToLower()) ||
                     (left.nThreadID != right.nThreadID)));
        }
    }

    #endregion

} // END NAMESPACE Jallavik.Cms.Instrumentation
