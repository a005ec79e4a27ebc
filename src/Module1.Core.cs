/*
 * Bridges native pointer-based structures and managed EllemexConnect.Core objects for Module1,
 * with enum translators between the native and Core service, device and connection types. Native
 * proxies are allocated with @new and filled by Construct helpers. Each managed object a proxy
 * wraps is reached through a root: a 32-bit word holding a GCHandle, which the Init, Assign, Get
 * and Free helpers create, retarget, read and release. NCCoreCppPrxy creates its notifier and
 * devices-manager proxies lazily, under a mutex whose handle it stores. The remaining code reads
 * raw offsets for two listener trees (node links, iterators, owner blocks, entry copies and
 * teardown), where each entry copy allocates its own GCHandle, and that handle must be freed
 * before the node memory is deleted.
 */
using Microsoft.VisualC;
using EllemexConnect;
using System;
using System.Diagnostics;
using Core = EllemexConnect.Core;

internal partial class Module1
{
    /// <summary>
    /// Maps each Core service type to the native value of the same name. Any value not listed,
    /// including Core's own Unknown, falls through to ServiceType.Unknown.
    /// </summary>
    internal static ServiceType Translate(Core.NCServiceSpec.ServiceType type)
    {
        switch (type)
        {
            case Core.NCServiceSpec.ServiceType.Undefined:
                return ServiceType.Undefined;
        
            case Core.NCServiceSpec.ServiceType.Master:
                return ServiceType.Master;
        
            case Core.NCServiceSpec.ServiceType.Proxy:
                return ServiceType.Proxy;
        
            case Core.NCServiceSpec.ServiceType.Device:
                return ServiceType.Device;
        
            case Core.NCServiceSpec.ServiceType.Local:
                return ServiceType.Local;
        }
        return ServiceType.Unknown;
    }

    internal unsafe static INCService* CreateInfoService()
    {
        NCServiceCppPrxy* res;
        // The managed service is created before any native memory is taken, so if the factory
        // throws there is nothing to release here.
        Core.INCService NetProxy = Core.NCInfoServiceFactory.CreateInfoService();
        // This creation pattern is shared by the Create and Get helpers. Raw memory is allocated
        // and the constructor runs inside try. The finally block deletes the memory only if
        // construction threw and left constructed false; the exception still propagates. A null
        // allocation gives a null result instead of a constructor call.
        NCServiceCppPrxy* CppPrxy = (NCServiceCppPrxy*) @new(12u);
        bool constructed = false;
        try
        {
            if (CppPrxy != null)
            {
                res = ConstructServiceProxy(CppPrxy, NetProxy);
            }
            else
            {
                res = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) CppPrxy);
            }
        }
        return (INCService*) res;
    }

    /// <summary>
    /// Uses the same allocate-then-construct pattern as CreateInfoService, but no managed object is
    /// made here. deviceid and core go straight to ConstructInfoServiceProxy.
    /// </summary>
    internal unsafe static IInfoService* CreateInfoServiceClient(NCString* deviceid, INCCore* core)
    {
        InfoServiceCppPrxy* res;
        InfoServiceCppPrxy* CppPrxy = (InfoServiceCppPrxy*) @new(8u);
        bool constructed = false;
        try
        {
            if (CppPrxy != null)
            {
                res = ConstructInfoServiceProxy(CppPrxy, deviceid, core);
            }
            else
            {
                res = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) CppPrxy);
            }
        }
        return (IInfoService*) res;
    }

    /// <summary>
    /// Allocates a GCHandle with a null target and stores it as a 32-bit word at e. The slot can
    /// later be retargeted by AssignInfoServiceRoot without another allocation. Each Init must be
    /// paired with one FreeInfoServiceRoot.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static InfoServiceRoot* InitInfoServiceRoot(InfoServiceRoot* e)
    {
        InfoServiceRoot* r;
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(null);
        *((int*) e) = p.ToInt32();
        r = e;
        return r;
    }

    /// <summary>
    /// Works like the one-argument form, but the handle targets t at once and keeps t reachable for
    /// the garbage collector until the handle is freed.
    /// </summary>
    unsafe internal static InfoServiceRoot* InitInfoServiceRoot(InfoServiceRoot* e, Core.INCInfoService t)
    {
        InfoServiceRoot* r;
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(t);
        *((int*) e) = p.ToInt32();
        r = e;
        return r;
    }

    /// <summary>
    /// Frees the handle stored in the slot and zeroes the word. After this, Get or Assign must not
    /// be used on the root until it is initialised again.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static void FreeInfoServiceRoot(InfoServiceRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) e) = 0;
    }

    /// <summary>
    /// Changes the target of the existing handle in place. The handle value stored at e stays the
    /// same, so any other copy of this word sees the new target.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static InfoServiceRoot* AssignInfoServiceRoot(InfoServiceRoot* e, Core.INCInfoService t)
    {
        InfoServiceRoot* r;
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Target = t;
        r = e;
        return r;
    }

    /// <summary>
    /// Returns the handle's target. A root set up by the null form and never assigned returns null.
    /// </summary>
    unsafe internal static Core.INCInfoService GetInfoServiceRoot(InfoServiceRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (Core.INCInfoService) h.Target;
    }

    /// <summary>
    /// Atomically increments the 32-bit counter at byte offset 4 of the record and returns the new
    /// value; for example, 1 becomes 2 and 2 is returned.
    /// </summary>
    unsafe internal static int AddServiceRef(ServiceRecord* e)
    {
        return InterlockedIncrement((int*) ((byte*) e + 4));
    }

    /// <summary>
    /// Reads the word at offset 12 as a pointer to the record's ServiceSpec. The spec itself is not
    /// copied.
    /// </summary>
    unsafe internal static ServiceSpec* GetServiceSpec(ServiceRecord* e)
    {
        return (ServiceSpec*) *((int*) ((byte*) e + 12));
    }

    /// <summary>
    /// Returns the raw state word at offset 8 as a plain read, with no interlocked access.
    /// </summary>
    unsafe internal static int GetServiceState(ServiceRecord* e)
    {
        return *((int*) ((byte*) e + 8));
    }

    /// <summary>
    /// Translates a native device type to a Core device type. Unlisted values map to Undefined, not
    /// to an Unknown value as the service-type translators do.
    /// </summary>
    internal static Core.NCDeviceSpec.DeviceType Translate(DeviceType type)
    {
        switch (type)
        {
            case DeviceType.Undefined:
                return Core.NCDeviceSpec.DeviceType.Undefined;
        
            case DeviceType.Service:
                return Core.NCDeviceSpec.DeviceType.Service;
        
            case DeviceType.CppService:
                return Core.NCDeviceSpec.DeviceType.CppService;
        
            case DeviceType.NetService:
                return Core.NCDeviceSpec.DeviceType.NetService;
        
            case DeviceType.Controller:
                return Core.NCDeviceSpec.DeviceType.Controller;
        }
        return Core.NCDeviceSpec.DeviceType.Undefined;
    }

    /// <summary>
    /// Is the reverse of the first Translate: each named native service type maps to the Core value
    /// of the same name, and anything else maps to Core Unknown.
    /// </summary>
    internal static Core.NCServiceSpec.ServiceType Translate(ServiceType type)
    {
        switch (type)
        {
            case ServiceType.Undefined:
                return Core.NCServiceSpec.ServiceType.Undefined;
        
            case ServiceType.Master:
                return Core.NCServiceSpec.ServiceType.Master;
        
            case ServiceType.Proxy:
                return Core.NCServiceSpec.ServiceType.Proxy;
        
            case ServiceType.Device:
                return Core.NCServiceSpec.ServiceType.Device;
        
            case ServiceType.Local:
                return Core.NCServiceSpec.ServiceType.Local;
        }
        return Core.NCServiceSpec.ServiceType.Unknown;
    }

    /// <summary>
    /// Allocates the core proxy and passes params to ConstructCoreProxy. The accessors below rely
    /// on this proxy layout: core root at offset 4, startup params embedded at 8, notifier pointer
    /// at 120, devices-manager pointer at 124 and mutex handle at 128.
    /// </summary>
    internal unsafe static INCCore* CreateNCCore(StartupParams* @params)
    {
        NCCoreCppPrxy* res;
        NCCoreCppPrxy* CppPrxy = (NCCoreCppPrxy*) @new(132u);
        bool constructed = false;
        try
        {
            if (CppPrxy != null)
            {
                res = ConstructCoreProxy(CppPrxy, @params);
            }
            else
            {
                res = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) CppPrxy);
            }
        }
        return (INCCore*) res;
    }

    /// <summary>
    /// Returns the address of the params block inside the proxy, not a copy, so the pointer is
    /// valid only while the proxy lives.
    /// </summary>
    unsafe internal static StartupParams* GetStartupParams(NCCoreCppPrxy* e)
    {
        return (StartupParams*) ((byte*) e + 8);
    }

    /// <summary>
    /// Frees the listener handle in the second word of a source pair and zeroes it. The key word at
    /// offset 0 is left unchanged.
    /// </summary>
    unsafe internal static void FreeEntryRoot(std.MasterListenerPairSource* e)
    {
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    /// <summary>
    /// Performs the same handle release for a pair stored in the map.
    /// </summary>
    unsafe internal static void FreeEntryRoot(std.MasterListenerPair* e)
    {
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    /// <summary>
    /// Creates the devices-manager proxy lazily with double-checked locking. The slot at offset 124
    /// is read without the lock; only when it is zero is the mutex at offset 128 taken and the slot
    /// tested again, so two threads racing on first use build one proxy. ReleaseMutex runs in
    /// finally on every path, including the early null return.
    /// </summary>
    unsafe internal static INCDevicesManager* GetDevicesManager(NCCoreCppPrxy* e)
    {
        NCDevicesManagerCppPrxy* pINCDevicesManager;
        int* p = (int*) ((byte*) e + 124);
        NCDevicesManagerCppPrxy* CppPrxy;
        if (*p == 0)
        {
            try
            {
                WaitForSingleObject(*((void**) ((byte*) e + 128)), uint.MaxValue);
                // Tests the slot a second time under the mutex, because another thread may have
                // filled it while this one waited.
                if (*p == 0)
                {
                    // Asks the managed core, reached through the root at offset 4, for its devices
                    // manager.
                    Core.INCDevicesManager NetProxy = CoreRootTarget((CoreRoot*) ((byte*) e + 4)).GetDevicesManager();
                    // A null manager returns null and leaves the slot zero, so the next call tries
                    // again.
                    if (NetProxy == null)
                    {
                        return null;
                    }
                    CppPrxy = (NCDevicesManagerCppPrxy*) @new(44u);
                    bool constructed = false;
                    try
                    {
                        if (CppPrxy != null)
                        {
                            pINCDevicesManager = ConstructDevicesManagerProxy(CppPrxy, NetProxy);
                        }
                        else
                        {
                            pINCDevicesManager = null;
                        }
                        constructed = true;
                    }
                    finally
                    {
                        if (!constructed)
                        {
                            delete((void*) CppPrxy);
                        }
                    }
                    // Stores the new proxy into the cached slot only after construction has
                    // finished.
                    ResetDevicesManagerPtr((std.DevicesManagerPtr*) p, pINCDevicesManager);
                }
            }
            finally
            {
                ReleaseMutex(*((void**) ((byte*) e + 128)));
            }
        }
        // Returns whatever pointer the slot holds after the locked section. Once the slot is set,
        // later calls skip the lock entirely.
        return (INCDevicesManager*) *p;
    }

    /// <summary>
    /// Uses the same lazy, mutex-guarded creation as GetDevicesManager, for the notifier slot at
    /// offset 120. Both share the one mutex at offset 128, so creating one proxy blocks creating
    /// the other.
    /// </summary>
    unsafe internal static INCNotifier* GetNotifier(NCCoreCppPrxy* e)
    {
        NCNotifierCppPrxy* pINCNotifier;
        int* p = (int*) ((byte*) e + 120);
        NCNotifierCppPrxy* CppPrxy;
        if (*p == 0)
        {
            try
            {
                WaitForSingleObject(*((void**) ((byte*) e + 128)), uint.MaxValue);
                if (*p == 0)
                {
                    Core.INCNotifier NetProxy = CoreRootTarget((CoreRoot*) ((byte*) e + 4)).GetNotifier();
                    if (NetProxy == null)
                    {
                        return null;
                    }
                    CppPrxy = (NCNotifierCppPrxy*) @new(8u);
                    bool constructed = false;
                    try
                    {
                        if (CppPrxy != null)
                        {
                            pINCNotifier = ConstructNotifierProxy(CppPrxy, NetProxy);
                        }
                        else
                        {
                            pINCNotifier = null;
                        }
                        constructed = true;
                    }
                    finally
                    {
                        if (!constructed)
                        {
                            delete((void*) CppPrxy);
                        }
                    }
                    // Publishes the finished notifier proxy into its slot.
                    ResetNotifierPtr((std.NotifierPtr*) p, pINCNotifier);
                }
            }
            finally
            {
                ReleaseMutex(*((void**) ((byte*) e + 128)));
            }
        }
        return (INCNotifier*) *p;
    }

    /// <summary>
    /// Reads the core root handle at offset 4 of the proxy, which is the same word CoreRootTarget
    /// reads when given e plus 4.
    /// </summary>
    unsafe internal static Core.INCCore GetCore(NCCoreCppPrxy* e)
    {
        IntPtr p = new IntPtr(*((int*) ((byte*) e + 4)));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (Core.INCCore) h.Target;
    }

    /// <summary>
    /// These are the core-root counterparts of the InfoServiceRoot helpers: a null-target handle
    /// that AssignCoreRoot retargets and FreeCoreRoot releases.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static CoreRoot* InitCoreRoot(CoreRoot* e)
    {
        CoreRoot* r;
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(null);
        *((int*) e) = p.ToInt32();
        r = e;
        return r;
    }

    [DebuggerStepThrough]
    unsafe internal static void FreeCoreRoot(CoreRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) e) = 0;
    }

    /// <summary>
    /// Retargets without a new allocation, so the root must already hold a handle from
    /// InitCoreRoot.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static CoreRoot* AssignCoreRoot(CoreRoot* e, Core.INCCore t)
    {
        CoreRoot* r;
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Target = t;
        r = e;
        return r;
    }

    /// <summary>
    /// GetCoreRoot and CoreRootTarget read the slot the same way and return the same object for the
    /// same root.
    /// </summary>
    unsafe internal static Core.INCCore GetCoreRoot(CoreRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (Core.INCCore) h.Target;
    }

    unsafe internal static Core.INCCore CoreRootTarget(CoreRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (Core.INCCore) h.Target;
    }

    /// <summary>
    /// Builds the end iterator. Its node word is the map's header pointer stored at offset 24, and
    /// its owner word is copied from the map's first word.
    /// </summary>
    unsafe internal static std.MasterListenerMap.iterator* MapEnd(std.MasterListenerMap* e, std.MasterListenerMap.iterator* i)
    {
        *((int*) ((byte*) i + 4)) = *((int*) ((byte*) e + 24));
        *((int*) i) = *((int*) e);
        return i;
    }

    /// <summary>
    /// Stores the raw proxy address. It takes no ownership and does not free what the slot held
    /// before.
    /// </summary>
    unsafe internal static std.NotifierPtr* InitNotifierPtr(std.NotifierPtr* e, NCNotifierCppPrxy* _Ptr)
    {
        *((int*) e) = (int) _Ptr;
        return e;
    }

    unsafe internal static NCNotifierCppPrxy* GetNotifierPtr(std.NotifierPtr* e)
    {
        return (NCNotifierCppPrxy*) *((int*) e);
    }

    /// <summary>
    /// Performs the same raw store for the devices-manager slot.
    /// </summary>
    unsafe internal static std.DevicesManagerPtr* InitDevicesManagerPtr(std.DevicesManagerPtr* e, NCDevicesManagerCppPrxy* _Ptr)
    {
        *((int*) e) = (int) _Ptr;
        return e;
    }

    unsafe internal static NCDevicesManagerCppPrxy* GetDevicesManagerPtr(std.DevicesManagerPtr* e)
    {
        return (NCDevicesManagerCppPrxy*) *((int*) e);
    }

    /// <summary>
    /// An iterator is two words: the owner at offset 0 and the node at offset 4. A zero owner, or
    /// two different owners, calls _invalid_parameter_noinfo. If that call returns, the nodes are
    /// still compared, so equal means both point at the same node.
    /// </summary>
    unsafe internal static bool IteratorsEqual(std.MasterListenerMap.const_iterator* e, std.MasterListenerMap.const_iterator* _Right)
    {
        int owner = *((int*) e);
        if (owner == 0 || owner != *((int*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return *((int*) ((byte*) e + 4)) == *((int*) ((byte*) _Right + 4));
    }

    /// <summary>
    /// Is the negation of IteratorsEqual and uses the same owner check.
    /// </summary>
    unsafe internal static bool IteratorsDiffer(std.MasterListenerMap.const_iterator* e, std.MasterListenerMap.const_iterator* _Right)
    {
        int owner = *((int*) e);
        if (owner == 0 || owner != *((int*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return *((int*) ((byte*) e + 4)) != *((int*) ((byte*) _Right + 4));
    }

    /// <summary>
    /// Wraps a managed listener proxy in a new handle so the native map entry keeps it reachable.
    /// </summary>
    unsafe internal static MasterListenerRoot* InitListenerRoot(MasterListenerRoot* e, MasterRegistrationStateListenerNetPrxy t)
    {
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(t);
        *((int*) e) = p.ToInt32();
        return e;
    }

    /// <summary>
    /// Copy-initialises by allocating a second, independent handle to the same target instead of
    /// copying the handle word. Each root can then be freed once, on its own, without invalidating
    /// the other.
    /// </summary>
    unsafe internal static MasterListenerRoot* InitListenerRoot(MasterListenerRoot* e, MasterListenerRoot* _Right)
    {
        IntPtr p = new IntPtr(*((int*) _Right));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        IntPtr q = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(h.Target);
        *((int*) e) = q.ToInt32();
        return e;
    }

    [DebuggerStepThrough]
    unsafe internal static void FreeListenerRoot(MasterListenerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) e) = 0;
    }

    /// <summary>
    /// Returns the listener the handle targets. The cast throws if the target is of another type.
    /// </summary>
    unsafe internal static MasterRegistrationStateListenerNetPrxy GetListenerRoot(MasterListenerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (MasterRegistrationStateListenerNetPrxy) h.Target;
    }

    /// <summary>
    /// Deletes the block whose address sits in the first word, undoing InitTreeProxy. The word
    /// itself is not cleared.
    /// </summary>
    unsafe internal static void ReleaseProxy(std.eo* e)
    {
        delete((void*) *((int*) e));
    }

    unsafe internal static void ReleaseProxy(std.ep* e)
    {
        delete((void*) *((int*) e));
    }

    unsafe internal static void ReleaseProxy(std.eq* e)
    {
        delete((void*) *((int*) e));
    }

    unsafe internal static void ReleaseProxy(std.er* e)
    {
        delete((void*) *((int*) e));
    }

    /// <summary>
    /// These accessors use this node layout: left link at offset 0, parent at 4, right at 8, stored
    /// value at 12 (key pointer, then listener handle at 16), colour byte at 20 and nil flag at 21.
    /// </summary>
    unsafe internal static sbyte* ColorOf(std.eq._Node* _Pnode)
    {
        return (sbyte*) ((byte*) _Pnode + 20);
    }

    /// <summary>
    /// A nonzero byte here marks the sentinel header, and EraseSubtree stops when it reaches one.
    /// </summary>
    unsafe internal static sbyte* IsNilOf(std.eq._Node* _Pnode)
    {
        return (sbyte*) ((byte*) _Pnode + 21);
    }

    /// <summary>
    /// The key is the first word of the stored value, a listener pointer.
    /// </summary>
    unsafe internal static IMasterRegistrationStateListener** KeyOf(std.eq._Node* _Pnode)
    {
        return (IMasterRegistrationStateListener**) ((byte*) _Pnode + 12);
    }

    unsafe internal static std.eq._Node** LeftOf(std.eq._Node* _Pnode)
    {
        return (std.eq._Node**) _Pnode;
    }

    unsafe internal static std.eq._Node** ParentOf(std.eq._Node* _Pnode)
    {
        return (std.eq._Node**) ((byte*) _Pnode + 4);
    }

    unsafe internal static std.eq._Node** RightOf(std.eq._Node* _Pnode)
    {
        return (std.eq._Node**) ((byte*) _Pnode + 8);
    }

    /// <summary>
    /// Positions an iterator at whatever node FindLowerBound returns for the key. No equality test
    /// happens here, so that node may hold a larger key or be the header. The owner word is zeroed
    /// first and set from the map only after the null check.
    /// </summary>
    unsafe internal static std.MasterListenerMap.iterator* FindListener(std.MasterListenerMap* e, std.MasterListenerMap.iterator* i, IMasterRegistrationStateListener** _Keyval)
    {
        std.eq._Node* node = FindLowerBound(e, _Keyval);
        *((int*) i) = 0;
        *((int*) ((byte*) i + 4)) = (int) node;
        if (e == null)
        {
            _invalid_parameter_noinfo();
        }
        *((int*) i) = *((int*) e);
        return i;
    }

    /// <summary>
    /// The map's header pointer sits at offset 24. LeftMost, Root and RightMost read the header's
    /// left, parent and right links respectively.
    /// </summary>
    unsafe internal static std.eq._Node** LeftMost(std.MasterListenerMap* e)
    {
        return (std.eq._Node**) *((int*) ((byte*) e + 24));
    }

    unsafe internal static std.eq._Node** RightMost(std.MasterListenerMap* e)
    {
        return (std.eq._Node**) (*((int*) ((byte*) e + 24)) + 8);
    }

    unsafe internal static std.eq._Node** Root(std.MasterListenerMap* e)
    {
        return (std.eq._Node**) (*((int*) ((byte*) e + 24)) + 4);
    }

    /// <summary>
    /// A pair begins with its key, so the pair's address is also the key's address.
    /// </summary>
    unsafe internal static IMasterRegistrationStateListener** KeyOfValue(std.MasterListenerPair* _Val)
    {
        return (IMasterRegistrationStateListener**) _Val;
    }

    unsafe internal static void ReleaseProxy(std.ez* e)
    {
        delete((void*) *((int*) e));
    }

    /// <summary>
    /// The allocator holds no state; both initialisation and copy simply return e.
    /// </summary>
    unsafe internal static std.es* InitAllocator(std.es* e)
    {
        return e;
    }

    /// <summary>
    /// Orders keys by pointer address, compared as unsigned 32-bit values. For example, 0x00000010
    /// sorts before 0xFFFFFFF0; a signed compare would reverse them, because the latter reads as
    /// -16.
    /// </summary>
    unsafe internal static bool LessThan(std.eb* e, IMasterRegistrationStateListener** _Left, IMasterRegistrationStateListener** _Right)
    {
        return (uint) *((int*) _Left) < (uint) *((int*) _Right);
    }

    /// <summary>
    /// Frees only the node memory. The handle in the node's value must be released first, through
    /// DestroyNode or DestroyValue.
    /// </summary>
    unsafe internal static void Deallocate(std.fa* e, std.eq._Node* _Ptr, uint __unnamed001)
    {
        delete((void*) _Ptr);
    }

    /// <summary>
    /// Frees the listener handle inside the node's value and zeroes it, but keeps the node memory
    /// for Deallocate.
    /// </summary>
    unsafe internal static void DestroyNode(std.fa* e, std.eq._Node* _Ptr)
    {
        std.MasterListenerPair* value = (std.MasterListenerPair*) ((byte*) _Ptr + 12);
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) value + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    /// <summary>
    /// Uses the same two-word layout as the other map iterators: the owner is copied from the
    /// list's first word and the node is stored as given. A null list is reported through
    /// _invalid_parameter_noinfo before the owner is read.
    /// </summary>
    unsafe internal static std.MasterListenerMap.iterator* InitIterator(std.MasterListenerMap.iterator* e, std.eq._Node* _Pnode, std.MasterListenerMap* _Plist)
    {
        *((int*) e) = 0;
        *((int*) ((byte*) e + 4)) = (int) _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        *((int*) e) = *((int*) _Plist);
        return e;
    }

    /// <summary>
    /// Advances through MoveNext, which takes the const form; both iterator forms share the same
    /// layout.
    /// </summary>
    unsafe internal static std.MasterListenerMap.iterator* Increment(std.MasterListenerMap.iterator* e)
    {
        MoveNext((std.MasterListenerMap.const_iterator*) e);
        return e;
    }

    unsafe internal static std.MasterListenerMap.const_iterator* Decrement(std.MasterListenerMap.const_iterator* e)
    {
        MovePrevious(e);
        return e;
    }

    unsafe internal static std.eq._Node* NodeOf(std.MasterListenerMap.const_iterator* e)
    {
        return (std.eq._Node*) *((int*) ((byte*) e + 4));
    }

    /// <summary>
    /// Returns the pair embedded in the node at offset 12; no copy is made.
    /// </summary>
    unsafe internal static std.MasterListenerPair* ValueOf(std.eq._Node* _Pnode)
    {
        return (std.MasterListenerPair*) ((byte*) _Pnode + 12);
    }

    /// <summary>
    /// Returns a fixed limit, regardless of the map's contents.
    /// </summary>
    unsafe internal static uint MaxSize(std.MasterListenerMap* e)
    {
        return 536870911u;
    }

    unsafe internal static std.es* InitAllocator(std.es* e, std.es* _Right)
    {
        return e;
    }

    /// <summary>
    /// Destroying a node-pointer element does nothing, since the element is a plain address.
    /// </summary>
    unsafe internal static void Destroy(std.fb* e, std.eq._Node** _Ptr)
    {
    }

    unsafe internal static std.MasterListenerMap.const_iterator* InitIterator(std.MasterListenerMap.const_iterator* e, std.eq._Node* _Pnode, std.MasterListenerMap* _Plist)
    {
        *((int*) e) = 0;
        *((int*) ((byte*) e + 4)) = (int) _Pnode;
        if (_Plist == null)
        {
            _invalid_parameter_noinfo();
        }
        *((int*) e) = *((int*) _Plist);
        return e;
    }

    unsafe internal static std.MasterListenerMap.const_iterator* Increment(std.MasterListenerMap.const_iterator* e)
    {
        MoveNext(e);
        return e;
    }

    /// <summary>
    /// Clears the first word without deleting anything it pointed to. If the block must be freed,
    /// call ReleaseProxy first.
    /// </summary>
    unsafe internal static std.fc* ResetProxy(std.fc* e)
    {
        *((int*) e) = 0;
        return e;
    }

    unsafe internal static std.fd* ResetProxy(std.fd* e)
    {
        *((int*) e) = 0;
        return e;
    }

    unsafe internal static uint MaxSize(std.es* e)
    {
        return 536870911u;
    }

    /// <summary>
    /// Copies the key word and allocates a fresh handle to the source's listener, so the copy and
    /// the original each own a handle. Freeing the original with FreeEntryRoot leaves the copy
    /// valid.
    /// </summary>
    unsafe internal static std.MasterListenerPair* CopyEntry(std.MasterListenerPair* e, std.MasterListenerPair* _Right)
    {
        *((int*) e) = *((int*) _Right);
        int* q = (int*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) ((byte*) _Right + 4)));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        IntPtr r = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(h.Target);
        *q = r.ToInt32();
        return e;
    }

    /// <summary>
    /// Tears down a subtree by recursing into each right child and walking left children in a loop,
    /// so recursion depth follows right links only. For each non-nil node, the left link is read
    /// before the node goes away; then the listener handle is freed and the node is deleted.
    /// Example: root A with left B and right C recurses on C, frees A, then continues at B. A nil
    /// starting node does nothing.
    /// </summary>
    unsafe internal static void EraseSubtree(std.MasterListenerMap* e, std.eq._Node* _Rootnode)
    {
        std.eq._Node* p = _Rootnode;
        if (*((sbyte*) ((byte*) _Rootnode + 21)) == 0)
        {
            do
            {
                EraseSubtree(e, *((std.eq._Node**) ((byte*) p + 8)));
                p = *((std.eq._Node**) p);
                std.MasterListenerPair* value = (std.MasterListenerPair*) ((byte*) _Rootnode + 12);
                MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) value + 4);
                IntPtr handle = new IntPtr(*((int*) q));
                System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) handle;
                h.Free();
                *((int*) q) = 0;
                delete((void*) _Rootnode);
                _Rootnode = p;
            }
            while (*((sbyte*) ((byte*) p + 21)) == 0);
        }
    }

    /// <summary>
    /// Allocates a 4-byte block holding a back pointer to the container and stores the block's
    /// address in the container's first word. Iterators copy that word as their owner, which is how
    /// IteratorsEqual tells containers apart. If the allocation returns null, the first word
    /// becomes zero.
    /// </summary>
    unsafe internal static std.eq* InitTreeProxy(std.eq* e, std.eb* _Parg, std.es* _Al)
    {
        void* p = @new(4u);
        std._Aux_cont* pdwOpaque;
        std._Aux_cont* r = (std._Aux_cont*) p;
        bool constructed = false;
        try
        {
            if (p != null)
            {
                *((int*) p) = (int) e;
                pdwOpaque = (std._Aux_cont*) p;
            }
            else
            {
                pdwOpaque = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) r, p);
            }
        }
        *((int*) e) = (int) pdwOpaque;
        return e;
    }

    /// <summary>
    /// Copies one node pointer into an uninitialised slot. A null destination is skipped without
    /// any error.
    /// </summary>
    unsafe internal static void Construct(std.fb* e, std.eq._Node** _Ptr, std.eq._Node** _Val)
    {
        if (_Ptr != null)
        {
            *((int*) _Ptr) = *((int*) _Val);
        }
    }

    /// <summary>
    /// Sets up the owner block the same way as the other InitTreeProxy, for the form that takes the
    /// comparator by value.
    /// </summary>
    unsafe internal static std.er* InitTreeProxy(std.er* e, std.eb _Parg, std.es* _Al)
    {
        void* p = @new(4u);
        std._Aux_cont* pdwOpaque;
        std._Aux_cont* r = (std._Aux_cont*) p;
        bool constructed = false;
        try
        {
            if (p != null)
            {
                *((int*) p) = (int) e;
                pdwOpaque = (std._Aux_cont*) p;
            }
            else
            {
                pdwOpaque = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) r, p);
            }
        }
        *((int*) e) = (int) pdwOpaque;
        return e;
    }

    /// <summary>
    /// Sets up the owner block for a container that takes only an allocator.
    /// </summary>
    unsafe internal static std.ez* InitTreeProxy(std.ez* e, std.es* _Al)
    {
        void* p = @new(4u);
        std._Aux_cont* pdwOpaque;
        std._Aux_cont* r = (std._Aux_cont*) p;
        bool constructed = false;
        try
        {
            if (p != null)
            {
                *((int*) p) = (int) e;
                pdwOpaque = (std._Aux_cont*) p;
            }
            else
            {
                pdwOpaque = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete((void*) r, p);
            }
        }
        *((int*) e) = (int) pdwOpaque;
        return e;
    }

    /// <summary>
    /// Works like the pair-to-pair CopyEntry, but copies from a source pair; a new handle to the
    /// same listener is allocated.
    /// </summary>
    unsafe internal static std.MasterListenerPair* CopyEntry(std.MasterListenerPair* e, std.MasterListenerPairSource* _Right)
    {
        *((int*) e) = *((int*) _Right);
        int* q = (int*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) ((byte*) _Right + 4)));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        IntPtr r = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(h.Target);
        *q = r.ToInt32();
        return e;
    }

    /// <summary>
    /// Releases only the handle in the node's value; the node memory stays allocated.
    /// </summary>
    unsafe internal static void DestroyValue(std.eq._Node* _Ptr)
    {
        std.MasterListenerPair* value = (std.MasterListenerPair*) ((byte*) _Ptr + 12);
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) value + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    unsafe internal static void Destroy(std.eq._Node** _Ptr)
    {
    }

    unsafe internal static std.fb* InitAllocator(std.fb* e, std.es* i)
    {
        return e;
    }

    unsafe internal static std.fa* InitAllocator(std.fa* e, std.es* i)
    {
        return e;
    }

    unsafe internal static void Construct(std.eq._Node** _Ptr, std.eq._Node** _Val)
    {
        if (_Ptr != null)
        {
            *((int*) _Ptr) = *((int*) _Val);
        }
    }

    unsafe internal static std.ca* InitAllocator(std.ca* e, std.es* i)
    {
        return e;
    }

    /// <summary>
    /// Frees the value's listener handle, then deletes the node memory only when bit 0 of i is set.
    /// The node address is returned either way: i = 1 frees both, i = 0 frees only the handle.
    /// </summary>
    unsafe internal static void* DeleteNode(std.eq._Node* e, uint i)
    {
        std.MasterListenerPair* value = (std.MasterListenerPair*) ((byte*) e + 12);
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) value + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
        if ((i & 1) != 0)
        {
            delete((void*) e);
        }
        return (void*) e;
    }

    /// <summary>
    /// Releases only the handle, the same as DestroyValue.
    /// </summary>
    unsafe internal static void DestructNode(std.eq._Node* e)
    {
        std.MasterListenerPair* value = (std.MasterListenerPair*) ((byte*) e + 12);
        MasterListenerRoot* q = (MasterListenerRoot*) ((byte*) value + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    /// <summary>
    /// Builds a source pair from a key and an existing root. It copies the key pointer and
    /// allocates a new handle to the root's target, so _Val2 keeps its own handle and stays with
    /// the caller.
    /// </summary>
    unsafe internal static std.MasterListenerPairSource* InitEntry(std.MasterListenerPairSource* e, IMasterRegistrationStateListener** _Val1, MasterListenerRoot* _Val2)
    {
        *((int*) e) = *((int*) _Val1);
        int* q = (int*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) _Val2));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        IntPtr r = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(h.Target);
        *q = r.ToInt32();
        return e;
    }

    /// <summary>
    /// Maps the three known connection states; any other Core value becomes Unknown.
    /// </summary>
    internal static ConnectionState Translate(Core.ConnectionState cs)
    {
        switch (cs)
        {
            case Core.ConnectionState.Connected:
                return ConnectionState.Connected;

            case Core.ConnectionState.Disconnected:
                return ConnectionState.Disconnected;

            case Core.ConnectionState.Connecting:
                return ConnectionState.Connecting;
        }
        return ConnectionState.Unknown;
    }

    /// <summary>
    /// These are the device-listener counterparts of the master-listener FreeEntryRoot overloads:
    /// they free the handle in the second word and zero it.
    /// </summary>
    unsafe internal static void FreeEntryRoot(std.ListenerPairSource* e)
    {
        ListenerRoot* q = (ListenerRoot*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    unsafe internal static void FreeEntryRoot(std.ListenerPair* e)
    {
        ListenerRoot* q = (ListenerRoot*) ((byte*) e + 4);
        IntPtr p = new IntPtr(*((int*) q));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) q) = 0;
    }

    /// <summary>
    /// The devices-manager root follows the same handle-slot rules as the info-service and core
    /// roots.
    /// </summary>
    [DebuggerStepThrough]
    unsafe internal static DevicesManagerRoot* InitDevicesManagerRoot(DevicesManagerRoot* e)
    {
        DevicesManagerRoot* r;
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(null);
        *((int*) e) = p.ToInt32();
        r = e;
        return r;
    }

    [DebuggerStepThrough]
    unsafe internal static void FreeDevicesManagerRoot(DevicesManagerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) e) = 0;
    }

    [DebuggerStepThrough]
    unsafe internal static DevicesManagerRoot* AssignDevicesManagerRoot(DevicesManagerRoot* e, Core.INCDevicesManager t)
    {
        DevicesManagerRoot* r;
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Target = t;
        r = e;
        return r;
    }

    unsafe internal static Core.INCDevicesManager GetDevicesManagerRoot(DevicesManagerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (Core.INCDevicesManager) h.Target;
    }

    /// <summary>
    /// Builds the end iterator for the device-listener map in the same way as for the
    /// master-listener map.
    /// </summary>
    unsafe internal static std.ListenerMap.iterator* MapEnd(std.ListenerMap* e, std.ListenerMap.iterator* i)
    {
        *((int*) ((byte*) i + 4)) = *((int*) ((byte*) e + 24));
        *((int*) i) = *((int*) e);
        return i;
    }

    /// <summary>
    /// Device records share the service record layout: counter at offset 4, state at 8 and spec
    /// pointer at 12.
    /// </summary>
    unsafe internal static int AddDeviceRef(DeviceRecord* e)
    {
        return InterlockedIncrement((int*) ((byte*) e + 4));
    }

    unsafe internal static DeviceSpec* GetDeviceSpec(DeviceRecord* e)
    {
        return (DeviceSpec*) *((int*) ((byte*) e + 12));
    }

    unsafe internal static int GetDeviceState(DeviceRecord* e)
    {
        return *((int*) ((byte*) e + 8));
    }

    /// <summary>
    /// Applies the same owner check and node comparison as the master-listener iterators.
    /// </summary>
    unsafe internal static bool IteratorsEqual(std.ListenerMap.const_iterator* e, std.ListenerMap.const_iterator* _Right)
    {
        int owner = *((int*) e);
        if (owner == 0 || owner != *((int*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return *((int*) ((byte*) e + 4)) == *((int*) ((byte*) _Right + 4));
    }

    unsafe internal static bool IteratorsDiffer(std.ListenerMap.const_iterator* e, std.ListenerMap.const_iterator* _Right)
    {
        int owner = *((int*) e);
        if (owner == 0 || owner != *((int*) _Right))
        {
            _invalid_parameter_noinfo();
        }
        return *((int*) ((byte*) e + 4)) != *((int*) ((byte*) _Right + 4));
    }

    /// <summary>
    /// Keeps the managed device listener proxy reachable through a new handle.
    /// </summary>
    unsafe internal static ListenerRoot* InitListenerRoot(ListenerRoot* e, DeviceChangeListenerNetPrxy t)
    {
        IntPtr p = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(t);
        *((int*) e) = p.ToInt32();
        return e;
    }

    /// <summary>
    /// Copies by allocating an independent handle to the same target, so each root is freed
    /// separately.
    /// </summary>
    unsafe internal static ListenerRoot* InitListenerRoot(ListenerRoot* e, ListenerRoot* _Right)
    {
        IntPtr p = new IntPtr(*((int*) _Right));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        IntPtr q = (IntPtr) System.Runtime.InteropServices.GCHandle.Alloc(h.Target);
        *((int*) e) = q.ToInt32();
        return e;
    }

    [DebuggerStepThrough]
    unsafe internal static void FreeListenerRoot(ListenerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        h.Free();
        *((int*) e) = 0;
    }

    /// <summary>
    /// Returns the target as a DeviceChangeListenerNetPrxy; the cast throws for any other type.
    /// </summary>
    unsafe internal static DeviceChangeListenerNetPrxy GetDeviceListenerRoot(ListenerRoot* e)
    {
        IntPtr p = new IntPtr(*((int*) e));
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle) p;
        return (DeviceChangeListenerNetPrxy) h.Target;
    }

    /// <summary>
    /// Deletes the block whose address is recorded in the first word.
    /// </summary>
    unsafe internal static void ReleaseProxy(std.fy* e)
    {
        delete((void*) *((int*) e));
    }
}
