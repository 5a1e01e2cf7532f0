/*
 * Routes Splat logging into NLog. Each Write overload converts Splat's level with ToNLogLevel and
 * hands the message, plus the exception when given, to the wrapped NLog logger. The overloads that
 * take a Type put that type's short name in front of the message.
 */
using System;
using Splat;

namespace SelbeVio.Dashboard.Services
{
    /// <summary>
    /// Splat's ILogger over an NLog logger, so that LogHost and this.Log() write to the NLog
    /// targets Bootstrapper configures. Level follows what the NLog configuration lets through.
    /// </summary>
    public class NLogLogger : ILogger
    {
        private readonly NLog.Logger logger;

        public NLogLogger(NLog.Logger logger)
        {
            this.logger = logger;
        }

        public LogLevel Level
        {
            get
            {
                // The checks run from the most verbose level downward, so the lowest level that
                // NLog lets through wins. With only Warn and above enabled, Debug and Info fail
                // and Warn is returned. If Debug through Error are all off, the result is Fatal.
                if (logger.IsDebugEnabled) return LogLevel.Debug;
                if (logger.IsInfoEnabled) return LogLevel.Info;
                if (logger.IsWarnEnabled) return LogLevel.Warn;
                if (logger.IsErrorEnabled) return LogLevel.Error;
                return LogLevel.Fatal;
            }
        }

        public void Write(string message, LogLevel logLevel)
        {
            logger.Log(ToNLogLevel(logLevel), message);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            logger.Log(ToNLogLevel(logLevel), exception, message);
        }

        public void Write(string message, Type type, LogLevel logLevel)
        {
            // Type.Name drops the namespace, so a message "started" from HomeViewModel is logged
            // as "HomeViewModel: started".
            logger.Log(ToNLogLevel(logLevel), $"{type.Name}: {message}");
        }

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            logger.Log(ToNLogLevel(logLevel), exception, $"{type.Name}: {message}");
        }

        private static NLog.LogLevel ToNLogLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Debug: return NLog.LogLevel.Debug;
                case LogLevel.Info: return NLog.LogLevel.Info;
                case LogLevel.Warn: return NLog.LogLevel.Warn;
                case LogLevel.Error: return NLog.LogLevel.Error;
                // Splat's Fatal, and any value outside the four named cases, maps to NLog's Fatal.
                default: return NLog.LogLevel.Fatal;
            }
        }
    }
}
