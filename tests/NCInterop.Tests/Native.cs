using System;
using System.Runtime.InteropServices;

// Native memory and GCHandle slots laid out as the native host lays them.
internal static unsafe class Native
{
    internal static byte* Alloc(int size)
    {
        // Zeroed by hand, since the tests rely on every field starting at zero.
        byte* memory = (byte*) Module1.@new((uint) size);
        for (int offset = 0; offset < size; offset++)
        {
            memory[offset] = 0;
        }
        return memory;
    }

    internal static int Handle(object target)
    {
        // Kept as a 4-byte int, as the native layouts store handles.
        return GCHandle.ToIntPtr(GCHandle.Alloc(target)).ToInt32();
    }

    internal static object Target(int handle)
    {
        return GCHandle.FromIntPtr(new IntPtr(handle)).Target;
    }
}
