// Stand-in for the iOS SDK (ObjCRuntime) on Linux: keeps state and calls back as iOS does; renders nothing.
using System;

namespace ObjCRuntime
{
    /// <summary>Handle of a native object; there are none here, so the handle constructors get an empty one.</summary>
    public readonly struct NativeHandle
    {
        public static implicit operator NativeHandle(IntPtr value) => default;
    }
}
