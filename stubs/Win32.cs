// Stand-in for the Windows SDK and C runtime types that the module names (windows.h, objidl.h and the
// CRT's start-up code): opaque structs, reached only through pointers and byte offsets.
internal struct _GUID { }
internal struct _ULARGE_INTEGER { }
internal struct IStream { }
internal struct ISequentialStream { }
internal struct IUnknown { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _EXCEPTION_POINTERS { }
internal struct _s__ThrowInfo { }

namespace a {
    internal struct ak { }
    internal struct cl { }
}

namespace b {
    internal class Progress {
        internal enum State { }
    }
}
