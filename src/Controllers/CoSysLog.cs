/*
 * Sends debug, error and info messages through static methods to the log4net logger named File.
 */
namespace JaldeTra.Controllers
{
    using System;
    using log4net;

    public class CoSysLog
    {
        private static string logFielPrefix = string.Empty;
        private static ILog logs = LogManager.GetLogger("File");

        /// <summary>
        /// obj.ToString() throws NullReferenceException when obj is null, whereas e may be null.
        /// </summary>
        public static void WriteDebugLog(object obj, Exception e)
        {
            logs.Debug(obj.ToString(), e);
        }

        public static void WriteErrorLog(object obj, Exception e)
        {
            logs.Error(obj.ToString(), e);
        }

        public static void WriteInfoLog(object obj)
        {
            logs.Info(obj.ToString());
        }
    }
}
