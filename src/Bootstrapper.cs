/*
 * Runs the given modules through a BootstrapperRunner, with a PlatformModule always placed first.
 */
using System.Linq;
using EnCore.iOS;

namespace EnCore
{
    public static class Bootstrapper
    {
        public static void Run(params Module[] modules)
        {
            new BootstrapperRunner().Run(modules.Prepend(new PlatformModule()).ToArray());
        }
    }
}
