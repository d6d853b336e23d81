using EnCore.IOC;

namespace EnCore
{
    /// <summary>
    /// The registered service of type T.
    /// </summary>
    public static class Service<T> where T : class
    {
        public static T GetInstance() => Container.Resolve<T>();
    }
}
