/*
 * Builds the native proxies that wrap managed core objects. Each constructor zeroes the proxy at
 * its fixed size, places a managed object in the root slot at +4 and returns the pointer it was
 * given. The managed object is either the one passed in or a new one from a core factory. The core
 * proxy is the largest at 132 bytes: after its root it keeps its own 112-byte copy of the startup
 * parameters, two pointer holders for the devices-manager and notifier proxies that start null,
 * and a mutex handle at +128.
 */
using EllemexConnect;
using Core = EllemexConnect.Core;

// The native proxies (+0 their vtable, which no managed code reads) and the managed ones that the
// listener maps and callback sets hold.
internal struct NCServiceCppPrxy { }
internal struct InfoServiceCppPrxy { }
internal struct NCCoreCppPrxy { }
internal struct NCDevicesManagerCppPrxy { }
internal struct NCNotifierCppPrxy { }
internal struct IStreamCppPrxy { }
internal struct DAVFileServiceCppPrxy { }
internal struct DAVPropertyCppPrxy { }

internal class MasterRegistrationStateListenerNetPrxy { }
internal class DeviceChangeListenerNetPrxy { }
internal class DAVChangeListenerNetPrxy { }
internal class NCEventCallbackNetPrxy { }

internal partial class Module1
{
    /// <summary>
    /// Clears one int per step, so size must be a multiple of 4; every size passed in this file
    /// (12, 8, 132, 44, 8) is.
    /// </summary>
    unsafe private static void ZeroProxy(void* e, int size)
    {
        for (int offset = 0; offset < size; offset += 4)
        {
            *((int*) ((byte*) e + offset)) = 0;
        }
    }

    unsafe internal static NCServiceCppPrxy* ConstructServiceProxy(NCServiceCppPrxy* e, Core.INCService t)
    {
        ZeroProxy(e, 12);
        // The root at +4 sits right after the vtable slot, which stays zero from ZeroProxy.
        CreateServiceRoot((ServiceRoot*) ((byte*) e + 4), t);
        return e;
    }

    unsafe internal static InfoServiceCppPrxy* ConstructInfoServiceProxy(InfoServiceCppPrxy* e, NCString* deviceid, INCCore* core)
    {
        ZeroProxy(e, 8);
        InfoServiceRoot* root = InitInfoServiceRoot((InfoServiceRoot*) ((byte*) e + 4));
        // The managed factory gets plain managed values: the NCString's UTF-16 buffer copied into
        // a new string, and the managed core that GetCore takes back out of the native core proxy.
        AssignInfoServiceRoot(root, Core.NCInfoServiceFactory.CreateInfoServiceClient(new string(GetNCStringBuffer(deviceid)), GetCore((NCCoreCppPrxy*) core)));
        return e;
    }

    unsafe internal static NCCoreCppPrxy* ConstructCoreProxy(NCCoreCppPrxy* e, StartupParams* @params)
    {
        ZeroProxy(e, 132);
        AssignCoreRoot(InitCoreRoot((CoreRoot*) ((byte*) e + 4)), Core.NCCoreFactory.CreateNCCore());
        // Copies the caller's 112 parameter bytes, 4 at a time, into the block that
        // GetStartupParams finds inside the proxy. The proxy therefore keeps no pointer to the
        // caller's memory.
        for (int offset = 0; offset < 112; offset += 4)
        {
            *((int*) ((byte*) GetStartupParams(e) + offset)) = *((int*) ((byte*) @params + offset));
        }
        // The notifier holder starts null, so no notifier proxy exists until one is made and
        // stored here.
        InitNotifierPtr((std.NotifierPtr*) ((byte*) e + 120), null);
        // The devices-manager holder likewise starts null. The next line stores, as an int at +128
        // (the last four bytes of the 132), the handle of a new unnamed mutex that no thread owns
        // yet.
        InitDevicesManagerPtr((std.DevicesManagerPtr*) ((byte*) e + 124), null);
        *((int*) ((byte*) e + 128)) = (int) CreateMutexW(null, 0, null);
        return e;
    }

    unsafe internal static NCDevicesManagerCppPrxy* ConstructDevicesManagerProxy(NCDevicesManagerCppPrxy* e, Core.INCDevicesManager t)
    {
        // 44 bytes: the vtable slot, then a devices-manager root that is initialised before the
        // managed object is assigned.
        ZeroProxy(e, 44);
        AssignDevicesManagerRoot(InitDevicesManagerRoot((DevicesManagerRoot*) ((byte*) e + 4)), t);
        return e;
    }

    unsafe internal static NCNotifierCppPrxy* ConstructNotifierProxy(NCNotifierCppPrxy* e, Core.INCNotifier t)
    {
        ZeroProxy(e, 8);
        CreateNotifierRoot((NotifierRoot*) ((byte*) e + 4), t);
        return e;
    }
}
