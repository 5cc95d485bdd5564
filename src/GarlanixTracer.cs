namespace LanbeTro.Helpers
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The program's tracer: hands every message on to System.Diagnostics.Trace and its listeners.
    /// </summary>
    public static class GarlanixTracer
    {
        public static void TraceInformation(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void TraceWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void TraceError(string message)
        {
            Trace.TraceError(message);
        }

        public static void TraceException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
