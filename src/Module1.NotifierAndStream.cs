/*
 * Connects native, pointer-based structures to managed objects. Native memory holds GCHandle
 * values as pointer-sized words, and the Create/Free/Assign/Get helpers allocate, release,
 * retarget and read those handles for notifiers, services, streams, subscribers and callbacks. A
 * second group of helpers walks binary-tree maps by reading node links and fields at fixed byte
 * offsets; their iterators carry a container proxy word and a node pointer. A third group exposes
 * a managed Stream through native stream read and write entry points and turns exceptions into COM
 * HRESULT codes. Copying a pair or root allocates a new handle to the same target, so each copy is
 * freed on its own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using EllemexConnect;
using EllemexConnect.Core;
using ListenerNode = std.ListenerTreeValue._Node;
using INCService = EllemexConnect.Core.INCService;
using INCNotifier = EllemexConnect.Core.INCNotifier;

internal partial class Module1 {
    /// <summary>
    /// COM E_FAIL, returned for I/O errors, a missing stream or any unexpected exception.
    /// </summary>
    private const int HResultFail = unchecked((int)0x80004005);
    /// <summary>
    /// COM E_NOTIMPL, returned by the stream methods that are not supported and when the managed
    /// stream throws NotSupportedException.
    /// </summary>
    private const int HResultNotImplemented = unchecked((int)0x80004001);

    /// <summary>
    /// Frees the separately allocated proxy block whose pointer is the container's first word; the
    /// matching Construct helpers below allocate it.
    /// </summary>
    internal static unsafe void DestroyProxy(std.ListenerTreeNodes* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.ListenerTreeValue* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.ListenerTreePointers* e) {
        delete(*(void**)e);
    }
    /// <summary>
    /// Node layout with 4-byte pointers: left link at 0, parent at 4, right at 8, value pair from
    /// 12 (key at 12, handle at 16), color byte at 20, nil flag byte at 21.
    /// </summary>
    internal static unsafe sbyte* NodeColor(ListenerNode* _Pnode) {
        return (sbyte*)((byte*)_Pnode + 20);
    }
    /// <summary>
    /// Non-zero marks a sentinel node; Erase stops at the first node where this byte is set.
    /// </summary>
    internal static unsafe sbyte* NodeIsNil(ListenerNode* _Pnode) {
        return (sbyte*)((byte*)_Pnode + 21);
    }
    /// <summary>
    /// The key is the first field of the value pair, so this shares offset 12 with NodeValue.
    /// </summary>
    internal static unsafe IDeviceChangeListener** NodeKey(ListenerNode* _Pnode) {
        return (IDeviceChangeListener**)((byte*)_Pnode + 12);
    }
    internal static unsafe ListenerNode** NodeLeft(ListenerNode* _Pnode) {
        return (ListenerNode**)_Pnode;
    }
    internal static unsafe ListenerNode** NodeParent(ListenerNode* _Pnode) {
        return (ListenerNode**)((byte*)_Pnode + 4);
    }
    internal static unsafe ListenerNode** NodeRight(ListenerNode* _Pnode) {
        return (ListenerNode**)((byte*)_Pnode + 8);
    }
    /// <summary>
    /// Finds the node with FindLowerBound and wraps it in an iterator that is bound to this map's
    /// proxy.
    /// </summary>
    internal static unsafe std.ListenerMap.iterator* LowerBound(std.ListenerMap* e, std.ListenerMap.iterator* i, IDeviceChangeListener** _Keyval) {
        ListenerNode* node = FindLowerBound(e, _Keyval);
        return InitIterator(i, node, e);
    }
    /// <summary>
    /// The map stores a pointer to its head node at offset 24; LeftMost, RightMost and Root return
    /// the address of that node's left, right and parent link so callers can read or overwrite the
    /// link.
    /// </summary>
    internal static unsafe ListenerNode** LeftMost(std.ListenerMap* e) {
        return NodeLeft(*(ListenerNode**)((byte*)e + 24));
    }
    internal static unsafe ListenerNode** RightMost(std.ListenerMap* e) {
        return NodeRight(*(ListenerNode**)((byte*)e + 24));
    }
    internal static unsafe ListenerNode** Root(std.ListenerMap* e) {
        return NodeParent(*(ListenerNode**)((byte*)e + 24));
    }
    /// <summary>
    /// The pair starts with the listener pointer, so the pair's address doubles as the key's
    /// address.
    /// </summary>
    internal static unsafe IDeviceChangeListener** PairKey(std.ListenerPair* _Val) {
        return (IDeviceChangeListener**)_Val;
    }
    internal static unsafe void DestroyProxy(std.ListenerTreeBase* e) {
        delete(*(void**)e);
    }
    internal static unsafe std.ListenerAllocator* ConstructAllocator(std.ListenerAllocator* e) {
        return e;
    }
    /// <summary>
    /// Orders keys by raw pointer value, so listeners are sorted and matched by identity, not by
    /// any content.
    /// </summary>
    internal static unsafe bool Less(std.ListenerLess* e, IDeviceChangeListener** _Left, IDeviceChangeListener** _Right) {
        return *_Left < *_Right;
    }
    /// <summary>
    /// The count argument is ignored; exactly one node is freed per call.
    /// </summary>
    internal static unsafe void DeallocateNode(std.ListenerNodeAllocator* e, ListenerNode* _Ptr, uint count) {
        delete(_Ptr);
    }
    /// <summary>
    /// Frees the handle in the value's second word (node offset 16) and zeroes it, leaving the node
    /// memory for DeallocateNode to release.
    /// </summary>
    internal static unsafe void DestroyValue(std.ListenerNodeAllocator* e, ListenerNode* _Ptr) {
        ListenerRoot* root = (ListenerRoot*)((byte*)NodeValue(_Ptr) + 4);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
    }
    /// <summary>
    /// An iterator is two words: the owning container's proxy at 0 and the node pointer at 4. The
    /// proxy word is what the Equal/NotEqual checks compare.
    /// </summary>
    internal static unsafe std.ListenerMap.iterator* InitIterator(std.ListenerMap.iterator* e, ListenerNode* _Pnode, std.ListenerMap* _Plist) {
        *(void**)e = null;
        *(ListenerNode**)((byte*)e + 4) = _Pnode;
        // A null container is reported through _invalid_parameter_noinfo before the proxy word is
        // read.
        if (_Plist == null) {
            _invalid_parameter_noinfo();
        }
        *(void**)e = *(void**)_Plist;
        return e;
    }
    /// <summary>
    /// Mutable and const iterators share a layout, so the const MoveNext is reused for the mutable
    /// iterator.
    /// </summary>
    internal static unsafe std.ListenerMap.iterator* Increment(std.ListenerMap.iterator* e) {
        MoveNext((std.ListenerMap.const_iterator*)e);
        return e;
    }
    internal static unsafe std.ListenerMap.const_iterator* Decrement(std.ListenerMap.const_iterator* e) {
        MovePrevious(e);
        return e;
    }
    /// <summary>
    /// Reads the node pointer from the iterator's second word.
    /// </summary>
    internal static unsafe ListenerNode* GetNode(std.ListenerMap.const_iterator* e) {
        return *(ListenerNode**)((byte*)e + 4);
    }
    /// <summary>
    /// The value pair is embedded in the node at offset 12, directly after the three links.
    /// </summary>
    internal static unsafe std.ListenerPair* NodeValue(ListenerNode* _Pnode) {
        return (std.ListenerPair*)((byte*)_Pnode + 12);
    }
    /// <summary>
    /// Returns a fixed element limit; the allocator overload below returns the same value.
    /// </summary>
    internal static unsafe uint MaxSize(std.ListenerMap* e) {
        return 536870911u;
    }
    internal static unsafe std.ListenerAllocator* ConstructAllocator(std.ListenerAllocator* e, std.ListenerAllocator* i) {
        return e;
    }
    internal static unsafe void DestroyNodePointer(std.ListenerNodePointerAllocator* e, ListenerNode** _Ptr) {
    }
    internal static unsafe std.ListenerMap.const_iterator* InitConstIterator(std.ListenerMap.const_iterator* e, ListenerNode* _Pnode, std.ListenerMap* _Plist) {
        *(void**)e = null;
        *(ListenerNode**)((byte*)e + 4) = _Pnode;
        if (_Plist == null) {
            _invalid_parameter_noinfo();
        }
        *(void**)e = *(void**)_Plist;
        return e;
    }
    internal static unsafe std.ListenerMap.const_iterator* Increment(std.ListenerMap.const_iterator* e) {
        MoveNext(e);
        return e;
    }
    internal static unsafe std.ListenerContainerBase* InitContainerBase(std.ListenerContainerBase* e) {
        *(void**)e = null;
        return e;
    }
    internal static unsafe std.ListenerContainerProxy* InitContainerProxy(std.ListenerContainerProxy* e) {
        *(void**)e = null;
        return e;
    }
    internal static unsafe uint MaxSize(std.ListenerAllocator* e) {
        return 536870911u;
    }
    /// <summary>
    /// Copies the key pointer as is but gives the destination its own handle to the same managed
    /// object. Freeing either pair later then leaves the other's handle valid.
    /// </summary>
    internal static unsafe std.ListenerPair* CopyListenerPair(std.ListenerPair* e, std.ListenerPair* i) {
        *(IDeviceChangeListener**)e = *(IDeviceChangeListener**)i;
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(void**)((byte*)i + 4)));
        *(void**)((byte*)e + 4) = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target)).ToPointer();
        return e;
    }
    /// <summary>
    /// Frees a whole subtree. It recurses into each node's right child, then continues down the
    /// left chain in the loop, so recursion depth follows right links only.
    /// </summary>
    internal static unsafe void Erase(std.ListenerMap* e, ListenerNode* _Rootnode) {
        ListenerNode* node = _Rootnode;
        // A sentinel node has its nil byte set; reaching one ends the walk without touching it.
        while (*NodeIsNil(node) == 0) {
            // The right subtree is erased before the current node is freed, while its right link
            // is still readable.
            Erase(e, *NodeRight(node));
            node = *NodeLeft(node);
            // The left child is saved in node first, because _Rootnode is released here and can no
            // longer be read afterwards.
            ListenerRoot* root = (ListenerRoot*)((byte*)NodeValue(_Rootnode) + 4);
            GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
            *(void**)root = null;
            delete(_Rootnode);
            _Rootnode = node;
        }
    }
    /// <summary>
    /// Allocates a 4-byte proxy block that points back at the container and stores the block's
    /// address in the container's first word. If allocation yields null, the container's proxy
    /// stays null, and later iterator comparisons on it fail their validity check.
    /// </summary>
    internal static unsafe std.ListenerTreeValue* ConstructTreeValue(std.ListenerTreeValue* e, std.ListenerLess* _Parg, std.ListenerAllocator* _Al) {
        void* memory = @new(4u);
        std._Aux_cont* proxy = null;
        if (memory != null) {
            *(void**)memory = e;
            proxy = (std._Aux_cont*)memory;
        }
        *(std._Aux_cont**)e = proxy;
        return e;
    }
    internal static unsafe void ConstructNodePointer(std.ListenerNodePointerAllocator* e, ListenerNode** _Ptr, ListenerNode** _Val) {
        if (_Ptr != null) {
            *_Ptr = *_Val;
        }
    }
    /// <summary>
    /// Same proxy set-up as ConstructTreeValue, for the pointer-holding variant.
    /// </summary>
    internal static unsafe std.ListenerTreePointers* ConstructTreePointers(std.ListenerTreePointers* e, std.ListenerLess _Parg, std.ListenerAllocator* _Al) {
        void* memory = @new(4u);
        std._Aux_cont* proxy = null;
        if (memory != null) {
            *(void**)memory = e;
            proxy = (std._Aux_cont*)memory;
        }
        *(std._Aux_cont**)e = proxy;
        return e;
    }
    internal static unsafe std.ListenerTreeBase* ConstructTreeBase(std.ListenerTreeBase* e, std.ListenerAllocator* _Al) {
        void* memory = @new(4u);
        std._Aux_cont* proxy = null;
        if (memory != null) {
            *(void**)memory = e;
            proxy = (std._Aux_cont*)memory;
        }
        *(std._Aux_cont**)e = proxy;
        return e;
    }
    /// <summary>
    /// Same handle duplication as CopyListenerPair, converting from the source pair type.
    /// </summary>
    internal static unsafe std.ListenerPair* ConvertListenerPair(std.ListenerPair* e, std.ListenerPairSource* _Right) {
        *(IDeviceChangeListener**)e = *(IDeviceChangeListener**)_Right;
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(void**)((byte*)_Right + 4)));
        *(void**)((byte*)e + 4) = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target)).ToPointer();
        return e;
    }
    internal static unsafe void DestroyValue(ListenerNode* _Ptr) {
        ListenerRoot* root = (ListenerRoot*)((byte*)NodeValue(_Ptr) + 4);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
    }
    internal static unsafe void DestroyNodePointer(ListenerNode** _Ptr) {
    }
    internal static unsafe std.ListenerNodePointerAllocator* ConstructNodePointerAllocator(std.ListenerNodePointerAllocator* e, std.ListenerAllocator* i) {
        return e;
    }
    internal static unsafe std.ListenerNodeAllocator* ConstructNodeAllocator(std.ListenerNodeAllocator* e, std.ListenerAllocator* i) {
        return e;
    }
    internal static unsafe void ConstructNodePointer(ListenerNode** _Ptr, ListenerNode** _Val) {
        if (_Ptr != null) {
            *_Ptr = *_Val;
        }
    }
    internal static unsafe std.ProxyAllocator* ConstructProxyAllocator(std.ProxyAllocator* e, std.ListenerAllocator* i) {
        return e;
    }
    /// <summary>
    /// Always frees the stored handle. Bit 0 of flags decides whether the node memory is also
    /// released; the pointer is returned in both cases.
    /// </summary>
    internal static unsafe void* DeleteNode(ListenerNode* e, uint flags) {
        ListenerRoot* root = (ListenerRoot*)((byte*)NodeValue(e) + 4);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
        if ((flags & 1u) != 0u) {
            delete(e);
        }
        return e;
    }
    internal static unsafe void ReleaseNode(ListenerNode* e) {
        ListenerRoot* root = (ListenerRoot*)((byte*)NodeValue(e) + 4);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
    }
    /// <summary>
    /// Builds a pair from a key and a root. The root's handle is duplicated, so the caller still
    /// owns and must free the original root.
    /// </summary>
    internal static unsafe std.ListenerPairSource* MakeListenerPair(std.ListenerPairSource* e, IDeviceChangeListener** _Val1, ListenerRoot* _Val2) {
        *(IDeviceChangeListener**)e = *_Val1;
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(void**)_Val2));
        *(void**)((byte*)e + 4) = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target)).ToPointer();
        return e;
    }
    /// <summary>
    /// Pins nothing; it only allocates a normal handle that keeps the notifier reachable until
    /// FreeNotifierRoot runs.
    /// </summary>
    internal static unsafe NotifierRoot* CreateNotifierRoot(NotifierRoot* e, INCNotifier t) {
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(t)).ToPointer();
        return e;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeNotifierRoot(NotifierRoot* e) {
        GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Free();
        *(void**)e = null;
    }
    /// <summary>
    /// Returns the handle's current target; the cast throws if the target is not an INCNotifier.
    /// </summary>
    internal static unsafe INCNotifier GetNotifier(NotifierRoot* e) {
        return (INCNotifier)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    /// <summary>
    /// Atomically increments the reference count at offset 4 and returns the new count.
    /// </summary>
    internal static unsafe int AddRef(SubscriptionRecord* e) {
        return InterlockedIncrement((int*)((byte*)e + 4));
    }
    internal static unsafe NCSubscriptionData* GetSubscriptionData(SubscriptionRecord* e) {
        return *(NCSubscriptionData**)((byte*)e + 12);
    }
    /// <summary>
    /// The record keeps the cookie at offset 8 and a pointer to the subscription data at offset 12.
    /// </summary>
    internal static unsafe int GetCookie(SubscriptionRecord* e) {
        return *(int*)((byte*)e + 8);
    }
    /// <summary>
    /// The proxy keeps the service handle in its second word, offset 4.
    /// </summary>
    internal static unsafe INCService GetService(NCServiceCppPrxy* e) {
        return (INCService)GCHandle.FromIntPtr(new IntPtr(*(void**)((byte*)e + 4))).Target;
    }
    internal static unsafe ServiceRoot* CreateServiceRoot(ServiceRoot* e, INCService t) {
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(t)).ToPointer();
        return e;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeServiceRoot(ServiceRoot* e) {
        GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Free();
        *(void**)e = null;
    }
    internal static unsafe INCService GetService(ServiceRoot* e) {
        return (INCService)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    internal static unsafe INCService DerefService(ServiceRoot* e) {
        return (INCService)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    /// <summary>
    /// The stream proxy's reference count is at offset 8; the stream handle itself is at offset 4.
    /// </summary>
    internal static unsafe uint AddRef(IStreamCppPrxy* e) {
        return (uint)InterlockedIncrement((int*)((byte*)e + 8));
    }
    internal static unsafe IStream* InitStream(IStream* e) {
        return e;
    }
    internal static unsafe ISequentialStream* InitSequentialStream(ISequentialStream* e) {
        return e;
    }
    internal static unsafe IUnknown* InitUnknown(IUnknown* e) {
        return e;
    }
    /// <summary>
    /// Fills the native buffer by calling the managed stream until cb bytes are collected or a read
    /// returns 0. Success (0) is returned even when fewer bytes arrive, and the actual total goes
    /// to pcbRead.
    /// </summary>
    internal static unsafe int Read(IStreamCppPrxy* e, void* pv, uint cb, uint* pcbRead) {
        try {
            StreamRoot* stream = (StreamRoot*)((byte*)e + 4);
            // A freed or retargeted-to-null handle makes the read fail with E_FAIL rather than
            // throw.
            if (GetStream(stream) == null) {
                return HResultFail;
            }
            byte* target = (byte*)pv;
            // cb above int.MaxValue casts to a negative size, and the array creation throws
            // OverflowException; the final catch turns that into E_FAIL.
            byte[] buffer = new byte[(int)cb];
            int total = 0;
            // Each read lands at buffer offset 0 and is copied out at once, so one buffer of cb
            // bytes is enough however many reads occur.
            int read = DerefStream(stream).Read(buffer, 0, (int)cb);
            while (read > 0) {
                Marshal.Copy(buffer, 0, new IntPtr(target), read);
                target += read;
                total += read;
                cb -= (uint)read;
                // Example: cb = 10, first read returns 6, six bytes are copied, target advances 6
                // and cb becomes 4. The next read asks for 4, returns 4, cb reaches 0 here and the
                // loop ends with total = 10.
                if (cb <= 0u) {
                    break;
                }
                read = DerefStream(stream).Read(buffer, 0, (int)cb);
            }
            // pcbRead is optional; when given it receives the total over all reads, which can be 0
            // at end of stream.
            if (pcbRead != null) {
                *pcbRead = (uint)total;
            }
            return 0;
        } catch (IOException) {
            return HResultFail;
        } catch (NotSupportedException) {
            return HResultNotImplemented;
        } catch (NCCoreException) {
            return HResultFail;
        } catch (Exception) {
            return HResultFail;
        }
    }
    /// <summary>
    /// Copies cb bytes from native memory into a managed array and hands them to the stream in one
    /// Write call.
    /// </summary>
    internal static unsafe int Write(IStreamCppPrxy* e, void* pv, uint cb, uint* pcbWritten) {
        try {
            StreamRoot* stream = (StreamRoot*)((byte*)e + 4);
            if (GetStream(stream) == null) {
                return HResultFail;
            }
            byte[] buffer = new byte[(int)cb];
            Marshal.Copy(new IntPtr(pv), buffer, 0, (int)cb);
            DerefStream(stream).Write(buffer, 0, (int)cb);
            // Stream.Write either accepts every byte or throws, so cb is reported as written on
            // success.
            if (pcbWritten != null) {
                *pcbWritten = cb;
            }
            return 0;
        } catch (IOException) {
            return HResultFail;
        } catch (NotSupportedException) {
            return HResultNotImplemented;
        } catch (NCCoreException) {
            return HResultFail;
        } catch (Exception) {
            return HResultFail;
        }
    }
    /// <summary>
    /// Copying, transactions, region locks and cloning are not supported; each of these returns
    /// E_NOTIMPL at once.
    /// </summary>
    internal static unsafe int CopyTo(IStreamCppPrxy* e, IStream* pstm, _ULARGE_INTEGER cb, _ULARGE_INTEGER* pcbRead, _ULARGE_INTEGER* pcbWritten) {
        return HResultNotImplemented;
    }
    internal static unsafe int Commit(IStreamCppPrxy* e, uint grfCommitFlags) {
        return HResultNotImplemented;
    }
    internal static unsafe int Revert(IStreamCppPrxy* e) {
        return HResultNotImplemented;
    }
    internal static unsafe int LockRegion(IStreamCppPrxy* e, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType) {
        return HResultNotImplemented;
    }
    internal static unsafe int UnlockRegion(IStreamCppPrxy* e, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType) {
        return HResultNotImplemented;
    }
    internal static unsafe int Clone(IStreamCppPrxy* e, IStream** ppstm) {
        return HResultNotImplemented;
    }
    /// <summary>
    /// Allocates a handle to the stream and stores it in the root's only word.
    /// </summary>
    internal static unsafe StreamRoot* CreateStreamRoot(StreamRoot* e, Stream t) {
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(t)).ToPointer();
        return e;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeStreamRoot(StreamRoot* e) {
        GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Free();
        *(void**)e = null;
    }
    /// <summary>
    /// Changes the target of the existing handle instead of allocating a new one. The handle value
    /// stored in native memory stays the same, so every holder of that word sees the new stream.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe StreamRoot* AssignStreamRoot(StreamRoot* e, Stream t) {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)e));
        // The Target setter acts on the shared handle slot, not on a local copy, so the change is
        // visible through the stored pointer.
        handle.Target = t;
        return e;
    }
    internal static unsafe Stream GetStream(StreamRoot* e) {
        return (Stream)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    internal static unsafe Stream DerefStream(StreamRoot* e) {
        return (Stream)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    /// <summary>
    /// Compares the two 16-byte GUIDs byte by byte; returns 1 if all bytes match, 0 at the first
    /// difference.
    /// </summary>
    internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2) {
        byte* left = (byte*)rguid1;
        byte* right = (byte*)rguid2;
        for (int index = 0; index < 16; index++) {
            if (left[index] != right[index]) {
                return 0;
            }
        }
        return 1;
    }
    /// <summary>
    /// A callback entry keeps its callback handle at offset 8; it is freed and the word zeroed so
    /// it is not freed again.
    /// </summary>
    internal static unsafe void DestroyCallbackEntry(std.CallbackEntry* e) {
        CallbackRoot* root = (CallbackRoot*)((byte*)e + 8);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
    }
    internal static unsafe void DestroyCallbackEntry(std.ConstCallbackEntry* e) {
        CallbackRoot* root = (CallbackRoot*)((byte*)e + 8);
        GCHandle.FromIntPtr(new IntPtr(*(void**)root)).Free();
        *(void**)root = null;
    }
    /// <summary>
    /// Both set types share the tree layout, so assignment is delegated to the tree-level routine.
    /// </summary>
    internal static unsafe std.CallbackSet* AssignCallbackSet(std.CallbackSet* e, std.CallbackSet* i) {
        AssignCallbackTree((std.CallbackTree*)e, (std.CallbackTree*)i);
        return e;
    }
    internal static unsafe std.SubscriberSet* AssignSubscriberSet(std.SubscriberSet* e, std.SubscriberSet* i) {
        AssignSubscriberTree((std.SubscriberTree*)e, (std.SubscriberTree*)i);
        return e;
    }
    /// <summary>
    /// Creates a handle with a null target; AssignSubscriberRoot must set the subscriber before
    /// GetSubscriber returns anything but null.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe SubscriberRoot* CreateSubscriberRoot(SubscriberRoot* e) {
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
        return e;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeSubscriberRoot(SubscriberRoot* e) {
        GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Free();
        *(void**)e = null;
    }
    /// <summary>
    /// Retargets the existing handle in place, like AssignStreamRoot, so the stored handle word
    /// stays valid.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe SubscriberRoot* AssignSubscriberRoot(SubscriberRoot* e, INCSubscriber t) {
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)e));
        handle.Target = t;
        return e;
    }
    internal static unsafe INCSubscriber GetSubscriber(SubscriberRoot* e) {
        return (INCSubscriber)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    /// <summary>
    /// The end iterator points at the container's head node (pointer at offset 24) and carries the
    /// container's proxy word.
    /// </summary>
    internal static unsafe std.CallbackMap.iterator* End(std.CallbackMap* e, std.CallbackMap.iterator* i) {
        *(void**)((byte*)i + 4) = *(void**)((byte*)e + 24);
        *(void**)i = *(void**)e;
        return i;
    }
    internal static unsafe std.SubscriberMap.iterator* End(std.SubscriberMap* e, std.SubscriberMap.iterator* i) {
        *(void**)((byte*)i + 4) = *(void**)((byte*)e + 24);
        *(void**)i = *(void**)e;
        return i;
    }
    internal static unsafe std.NotifierMap.iterator* End(std.NotifierMap* e, std.NotifierMap.iterator* i) {
        *(void**)((byte*)i + 4) = *(void**)((byte*)e + 24);
        *(void**)i = *(void**)e;
        return i;
    }
    internal static unsafe CallbackRoot* CreateCallbackRoot(CallbackRoot* e, NCEventCallbackNetPrxy t) {
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(t)).ToPointer();
        return e;
    }
    /// <summary>
    /// Copies a root by allocating a new handle to the same callback object, so the two roots are
    /// freed independently.
    /// </summary>
    internal static unsafe CallbackRoot* CreateCallbackRoot(CallbackRoot* e, CallbackRoot* r) {
        GCHandle source = GCHandle.FromIntPtr(new IntPtr(*(void**)r));
        *(void**)e = GCHandle.ToIntPtr(GCHandle.Alloc(source.Target)).ToPointer();
        return e;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeCallbackRoot(CallbackRoot* e) {
        GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Free();
        *(void**)e = null;
    }
    internal static unsafe NCEventCallbackNetPrxy GetCallback(CallbackRoot* e) {
        return (NCEventCallbackNetPrxy)GCHandle.FromIntPtr(new IntPtr(*(void**)e)).Target;
    }
    /// <summary>
    /// Iterators from different containers, or with no container, are reported through
    /// _invalid_parameter_noinfo. After that check only the node pointers are compared.
    /// </summary>
    internal static unsafe bool NotEqual(std.CallbackMap.const_iterator* e, std.CallbackMap.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) != *(void**)((byte*)_Right + 4);
    }
    internal static unsafe bool Equal(std.SubscriberMap.const_iterator* e, std.SubscriberMap.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) == *(void**)((byte*)_Right + 4);
    }
    internal static unsafe bool NotEqual(std.SubscriberMap.const_iterator* e, std.SubscriberMap.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) != *(void**)((byte*)_Right + 4);
    }
    internal static unsafe std.CallbackTree.iterator* End(std.CallbackTree* e, std.CallbackTree.iterator* i) {
        *(void**)((byte*)i + 4) = *(void**)((byte*)e + 24);
        *(void**)i = *(void**)e;
        return i;
    }
    /// <summary>
    /// The element count is the int at offset 28, just after the head node pointer at 24.
    /// </summary>
    internal static unsafe bool IsEmpty(std.CallbackTree* e) {
        return *(int*)((byte*)e + 28) == 0;
    }
    internal static unsafe bool Equal(std.CallbackTree.const_iterator* e, std.CallbackTree.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) == *(void**)((byte*)_Right + 4);
    }
    internal static unsafe bool NotEqual(std.CallbackTree.const_iterator* e, std.CallbackTree.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) != *(void**)((byte*)_Right + 4);
    }
    internal static unsafe std.SubscriberTree.iterator* End(std.SubscriberTree* e, std.SubscriberTree.iterator* i) {
        *(void**)((byte*)i + 4) = *(void**)((byte*)e + 24);
        *(void**)i = *(void**)e;
        return i;
    }
    internal static unsafe bool IsEmpty(std.SubscriberTree* e) {
        return *(int*)((byte*)e + 28) == 0;
    }
    internal static unsafe bool NotEqual(std.SubscriberTree.const_iterator* e, std.SubscriberTree.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) != *(void**)((byte*)_Right + 4);
    }
    internal static unsafe bool NotEqual(std.NotifierMap.const_iterator* e, std.NotifierMap.const_iterator* _Right) {
        void* proxy = *(void**)e;
        if (proxy == null || proxy != *(void**)_Right) {
            _invalid_parameter_noinfo();
        }
        return *(void**)((byte*)e + 4) != *(void**)((byte*)_Right + 4);
    }
    /// <summary>
    /// The remaining overloads each free the proxy block allocated for one map or tree container,
    /// as the listener overloads above do.
    /// </summary>
    internal static unsafe void DestroyProxy(std.CallbackMapNodes* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.CallbackMapValue* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.CallbackMapPointers* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.SubscriberMapNodes* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.SubscriberMapValue* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.SubscriberMapPointers* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.NotifierMapNodes* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.NotifierMapValue* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.NotifierMapPointers* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.CallbackTreeNodes* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.CallbackTreeValue* e) {
        delete(*(void**)e);
    }
    internal static unsafe void DestroyProxy(std.SubscriberTreeNodes* e) {
        delete(*(void**)e);
    }
}
