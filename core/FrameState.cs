using System;

namespace EnCore
{
    /// <summary>
    /// States a frame can be in; several can hold at once.
    /// </summary>
    [Flags]
    public enum FrameState
    {
        Default = 0,
        Hidden = 1,
        Disabled = 2,
        Loading = 4,
        Valid = 8,
    }
}
