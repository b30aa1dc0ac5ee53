/*
 * Forwards application log messages to NLog, prefixing each text with the message identifier and
 * choosing the NLog level from the message type.
 */
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Enums;
using NLog;

namespace WELSAREX.Web.SelfHosted.Services
{
    public static class LogService
    {
       /// <summary>
       /// The logger is named after LogService itself, so every forwarded message carries this one
       /// logger name whatever code produced it.
       /// </summary>
       public static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static void LogMessage(LogMessage message)
        {
            string logMessage = message.Identifier + " " + message.Message;
            // Only Error, Warning and Info are mapped; a message with any other type value is not
            // logged at all.
            switch (message.Type)
            {
                case LogMessageType.Error:
                    Log.Error(logMessage);
                    break;
                case LogMessageType.Warning:
                    Log.Warn(logMessage);
                    break;
                case LogMessageType.Info:
                    Log.Info(logMessage);
                    break;
            }
        }
    }
}
