namespace EnCore
{
    /// <summary>
    /// Loads modules in the order given.
    /// </summary>
    public class BootstrapperRunner
    {
        public void Run(Module[] modules)
        {
            foreach (var module in modules)
                module.Load();
        }
    }
}
