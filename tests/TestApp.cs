using System;
using EnCore.IOC;
using Foundation;
using Xunit;

// Binders, services and the main run loop are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// The app's part in the tests: a module that registers the app's view factory, started the
    /// way an app starts, and a way to let queued main-thread work run.
    /// </summary>
    public static class TestApp
    {
        /// <summary>
        /// Makes the views the app knows; each test sets what it needs.
        /// </summary>
        public class ViewFactory : IViewFactory
        {
            public Func<string, string, object> Create { get; set; } = (type, kind) => null;

            public object CreateView(string type, string kind) => Create(type, kind);
        }

        private class AppModule : Module
        {
            public readonly ViewFactory Factory = new ViewFactory();

            public override void Load() => Container.Register<IViewFactory>(Factory);
        }

        /// <summary>
        /// Runs Bootstrapper.Run with the app's module and gives back its view factory.
        /// </summary>
        public static ViewFactory Start()
        {
            var module = new AppModule();
            Bootstrapper.Run(module);
            return module.Factory;
        }

        /// <summary>
        /// Runs the main run loop on this thread for a moment, so queued main-thread work runs.
        /// </summary>
        public static void RunMainLoop(double seconds = 0.1)
        {
            NSRunLoop.Main.RunUntil(NSDate.FromTimeIntervalSinceNow(seconds));
        }
    }
}
