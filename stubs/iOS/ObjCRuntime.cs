// Stand-in for the iOS SDK (ObjCRuntime) on Linux: keeps state and calls back as iOS does; renders nothing.
using System;

namespace ObjCRuntime
{
    /// <summary>Handle of a native object; here only a number that the handle constructors pass along.</summary>
    public readonly struct NativeHandle
    {
        private readonly IntPtr _handle;

        public NativeHandle(IntPtr handle)
        {
            _handle = handle;
        }

        public static implicit operator IntPtr(NativeHandle value) => value._handle;

        public static implicit operator NativeHandle(IntPtr value) => new NativeHandle(value);
    }
}
