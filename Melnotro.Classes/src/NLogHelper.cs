/*
 * Sets up NLog logging for a named service and formats exceptions for the log. ConfigurateLogger
 * replaces the whole logging configuration, so a second call discards the targets and rules from
 * the first.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.IO;

namespace Melnotro.Classes
{
    public static class NLogHelper
    {
        public static void ConfigurateLogger(string ServiceName)
        {
            LoggingConfiguration config = new LoggingConfiguration();
            FileTarget fileTarget = new FileTarget();

            // Logs go to a per-service folder under the directory of the configured database file,
            // with one file per day; for example, database file D:\Data\main.fdb and service
            // "Search" give D:\Data\logs\Search\<shortdate>.log.
            fileTarget.FileName = Path.Combine(AppsServerConfigWrapper.Instance.GetDataPath(new string[] { "logs", ServiceName }), "${shortdate}.log");
            fileTarget.Layout = "${longdate} ${uppercase:${level}} --> ${message}";
            fileTarget.Name = "lfile";
            fileTarget.ConcurrentWrites = true;

            config.AddTarget("logfile", fileTarget);
            // Messages at Info level and above, from every logger, are written.
            LoggingRule rule = new LoggingRule("*", LogLevel.Info, fileTarget);
            config.LoggingRules.Add(rule);

            LogManager.Configuration = config;
            LogManager.ReconfigExistingLoggers();
        }

        public static void Info(string message)
        {
            LogManager.GetCurrentClassLogger().Info(message);
        }

        public static string GetExceptionDetails(Exception exception)
        {
            string message = "";

            message += "\n\n Message: " + exception.Message;
            message += "\n\n Source: " + exception.Source;
            message += "\n\n Method: " + exception.TargetSite;
            message += "\n\n Stack Trace: \n\n" + exception.StackTrace;

            if (exception.InnerException != null)
                message += "\n\n Inner Exception: " + GetExceptionDetails(exception.InnerException);

            return message;

        }
    }

}
