using EnCore.IOC;

namespace EnCore.iOS
{
    /// <summary>
    /// Registers the iOS services (main-thread dispatcher, log service) and every binder of this
    /// assembly; <see cref="Bootstrapper"/> loads it ahead of the app's modules.
    /// </summary>
    public class PlatformModule : Module
    {
        public override void Load()
        {
            Container.Register<IMainThreadDispatcher>(new MainThreadDispatcher());
            Container.Register<ILogService>(new iOSLogService());
            FrameBinder.RegisterAll(typeof(PlatformModule).Assembly);
        }
    }
}
