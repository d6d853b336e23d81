/*
 * Sends log messages to the unified system log through OSLog on iOS 8 or later when no debugger is
 * attached, and to the console otherwise. Each level maps to an OSLog level: debug, info, error or
 * fault. Warnings go to the info level with a WARNING: prefix.
 */
using System.Diagnostics;
using CoreFoundation;
using UIKit;

namespace EnCore
{
    public class iOSLogService : ILogService
    {
        public void Message(string message)
        {
            // A plain message goes to the default OSLog level.
            if (UIDevice.CurrentDevice.CheckSystemVersion(8, 0) && !Debugger.IsAttached)
            {
                OSLog.Default.Log(message);
            }
            else
            {
                System.Console.WriteLine(message);
            }
        }

        public void Message(string message, LogMessageType messageType)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
                return;
            }

            switch (messageType)
            {
                // Finer has no matching OSLog level and uses the default one.
                case LogMessageType.Finer:
                    OSLog.Default.Log(OSLogLevel.Default, message);
                    break;
                case LogMessageType.Debug:
                    OSLog.Default.Log(OSLogLevel.Debug, message ?? "");
                    break;
                case LogMessageType.Info:
                    OSLog.Default.Log(OSLogLevel.Info, message ?? "");
                    break;
                case LogMessageType.Warning:
                    // A null message gives only the prefix, because string interpolation writes
                    // null as empty.
                    OSLog.Default.Log(OSLogLevel.Info, $"WARNING: {message}");
                    break;
                case LogMessageType.Error:
                    OSLog.Default.Log(OSLogLevel.Error, message ?? "");
                    break;
                case LogMessageType.Assert:
                    OSLog.Default.Log(OSLogLevel.Fault, message ?? "");
                    break;
                // An unknown message type logs a fixed fault message, and the given text is
                // dropped.
                default:
                    OSLog.Default.Log(OSLogLevel.Fault, "Unexpected message type");
                    break;
            }
        }

        public void Debug(string message)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                OSLog.Default.Log(OSLogLevel.Debug, message);
            }
        }

        public void Info(string message)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                OSLog.Default.Log(OSLogLevel.Info, message);
            }
        }

        public void Warn(string message)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                // Warnings have no OSLog level of their own, so they use Info with the same prefix
                // as Message with a Warning type.
                OSLog.Default.Log(OSLogLevel.Info, $"WARNING: {message}");
            }
        }

        public void Error(string message)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                OSLog.Default.Log(OSLogLevel.Error, message);
            }
        }

        public void Assert(string message)
        {
            if (!UIDevice.CurrentDevice.CheckSystemVersion(8, 0) || Debugger.IsAttached)
            {
                System.Console.WriteLine(message);
            }
            else
            {
                // Assert messages use Fault, the most severe OSLog level.
                OSLog.Default.Log(OSLogLevel.Fault, message);
            }
        }
    }
}
