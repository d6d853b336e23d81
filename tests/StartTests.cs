/*
 * Checks that Bootstrapper.Run sets up platform services before app modules load, that the
 * main-thread dispatcher queues work sent from other threads but runs it inline on the main
 * thread, and that log messages reach Console.Error with a level prefix. Bootstrapper and the
 * service registry are global, so each test calls Bootstrapper.Run itself, and CaptureLog
 * redirects Console.Error only while one logging call runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Foundation;
using UIKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// The start, main-thread dispatch and logging.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Records the dispatcher that can be resolved while Load runs, which shows whether the
        /// platform registered its services before this module loaded.
        /// </summary>
        private class ProbeModule : Module
        {
            public IMainThreadDispatcher DispatcherSeen;

            public override void Load() => DispatcherSeen = Service<IMainThreadDispatcher>.GetInstance();
        }

        [Fact]
        public void RunStartsThePlatformBeforeTheAppAndLeavesBindingReady()
        {
            Bootstrapper.Run();
            // Kept so the test can show that a second Run registers a new log service instead of
            // reusing this one.
            var before = Service<ILogService>.GetInstance();
            var module = new ProbeModule();
            Bootstrapper.Run(module);
            // The same instance was already resolvable inside Load, so the platform registration
            // came first.
            Assert.Same(Service<IMainThreadDispatcher>.GetInstance(), module.DispatcherSeen);
            Assert.NotSame(before, Service<ILogService>.GetInstance());

            // No run-loop pass follows, so the label must update synchronously: 3 shows as "3
            // items", then 4 as "4 items".
            var frame = new ValueEditorFrame<int> { Value = 3, Format = v => $"{v} items" };
            var label = new UILabel();
            label.BindFrame(frame);
            Assert.Equal("3 items", label.Text);
            frame.Value = 4;
            Assert.Equal("4 items", label.Text);
        }

        [Fact]
        public void DispatcherQueuesOffTheMainThreadAndRunsAtOnceOnIt()
        {
            Bootstrapper.Run();
            var dispatcher = Service<IMainThreadDispatcher>.GetInstance();
            var ran = new List<string>();

            // Wait only waits for BeginInvoke to return on the pool thread; ran is still empty
            // afterwards, so the action was queued rather than run.
            Task.Run(() => dispatcher.BeginInvoke(() => ran.Add("queued"))).Wait();
            Assert.Empty(ran);
            // On the main thread BeginInvoke runs at once, so "at once" comes before "after", and
            // "queued" runs first because it was queued earlier.
            NSRunLoop.Main.BeginInvokeOnMainThread(() =>
            {
                dispatcher.BeginInvoke(() => ran.Add("at once"));
                ran.Add("after");
            });
            TestApp.RunMainLoop();

            Assert.Equal(new[] { "queued", "at once", "after" }, ran);
        }

        [Theory]
        [InlineData(LogMessageType.Finer, "Default", "m")]
        [InlineData(LogMessageType.Debug, "Debug", "m")]
        [InlineData(LogMessageType.Info, "Info", "m")]
        [InlineData(LogMessageType.Warning, "Info", "WARNING: m")]
        [InlineData(LogMessageType.Error, "Error", "m")]
        [InlineData(LogMessageType.Assert, "Fault", "m")]
        [InlineData(LogMessageType.Unknown, "Fault", "Unexpected message type")]
        public void LogMessagesGoToUnifiedLoggingAtTheirLevel(LogMessageType type, string level, string written)
        {
            // Warning is written at the Info level with a "WARNING: " prefix, Finer at Default,
            // and Unknown writes a fixed text in place of the message.
            Assert.Equal($"{level}: {written}", CaptureLog(() => new iOSLogService().Message("m", type)));
        }

        [Fact]
        public void LogErrorReachesTheRegisteredLogService()
        {
            Bootstrapper.Run();
            // Log.Error goes through the ILogService that Run registered, so its output also lands
            // on the captured stream.
            Assert.Equal("Error: broken", CaptureLog(() => Log.Error("broken")));
        }

        /// <summary>
        /// The original writer is restored in finally even if log throws, and the text is trimmed
        /// so a trailing newline does not affect comparisons.
        /// </summary>
        private static string CaptureLog(Action log)
        {
            var original = Console.Error;
            var error = new StringWriter();
            Console.SetError(error);
            try
            {
                log();
            }
            finally
            {
                Console.SetError(original);
            }
            return error.ToString().Trim();
        }
    }
}
