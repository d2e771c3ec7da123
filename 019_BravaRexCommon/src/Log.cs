namespace BravaRex.Common
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Levelled log lines, written to the trace listeners with the level as their category.
    /// </summary>
    public static class Log
    {
        public static void LogImportant(string format, params object[] args) => Write("Important", format, args);

        public static void LogInformation(string format, params object[] args) => Write("Information", format, args);

        public static void LogWarning(string format, params object[] args) => Write("Warning", format, args);

        public static void LogError(string format, params object[] args) => Write("Error", format, args);

        public static void LogCritical(Exception exception, string message) => Write("Critical", "{0} {1}", new object[] { message, exception });

        static void Write(string level, string format, object[] args)
        {
            // A message built by concatenation may hold braces of its own, so it is formatted only
            // when there are arguments.
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text, level);
        }
    }

    public static class Contract
    {
        /// <summary>
        /// Throws when the condition does not hold.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// A failed driver request; StatusCode is the driver's status where it gave one.
    /// </summary>
    [Serializable]
    public class DriverAccessException : Exception
    {
        public DriverAccessException(string message) : base(message)
        {
        }

        public DriverAccessException(string message, long statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public DriverAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DriverAccessException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public long StatusCode { get; }
    }
}
