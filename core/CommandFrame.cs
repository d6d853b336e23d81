using System;

namespace EnCore
{
    /// <summary>
    /// Runs the action it is given.
    /// </summary>
    public class CommandFrame : Frame, ICommandFrame
    {
        private readonly Action _action;

        public CommandFrame(Action action)
        {
            _action = action;
        }

        public void Execute() => _action();
    }
}
