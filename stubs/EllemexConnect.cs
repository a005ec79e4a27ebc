// Stand-in for the native EllemexConnect SDK (C++), whose headers and library are not to be had here:
// its enums, its types as opaque structs reached only by byte offsets, and the NCString constructors
// compiled into the module. An NCString is +0 its length, +4 a 0-terminated UTF-16 buffer from new.
namespace EllemexConnect {
    internal enum ServiceType { Undefined, Master, Proxy, Device, Local, Unknown }
    internal enum DeviceType { Undefined, Service, CppService, NetService, Controller, EAny, EBDD, EDVD, ELocal, EONL }
    internal enum ConnectionState { Connected, Disconnected, Connecting, Unknown }
    internal enum DAVFileServiceMethodType {
        EUndefined, EAuthenticate, ECopyResource, ECreateResource, ECreateResourceInStream, ECreateResourceOutStream,
        ECreateResources, ECreateResourcesInStreams, ECreateResourcesOutStreams, EDeleteResource, EDeleteResources,
        EGetResource, EGetResourceInStream
    }
    internal enum DAVPropertyTypes {
        EBase64Binary, EBoolean, EByte, EChar, EDateTime, EDateTimeTz, EDecimal, EFloat, EInt, ELong, ENCString, EShort,
        EUri, EView, EDouble, ELockDiscovery, EActiveLock, EMultiStatus, EResponse, EDAVResourceType, ELockHandle,
        ESupportedLock,
        DAVProp_ResourceType, DAVProp_CreationDate, DAVProp_DisplayName, DAVProp_ContentLength, DAVProp_ContentLanguage,
        DAVProp_ContentType, DAVProp_ETag, DAVProp_LastModified, DAVProp_CreatorDisplayName, DAVProp_Comment,
        DAVProp_OverwriteProtected, DAVProp_PreferedCommandScope, DAVProp_MSData_Blob, DAVProp_FolderChildCount,
        DAVProp_FolderTreeChildCount, DAVProp_ReadOnly, DAVP_ND_ActivePath, DAVP_ND_ActiveState, DAVP_ND_UserIdentifier,
        DAVP_ND_DeviceName, DAVP_ND_Cookie, DAVProp_DAVFSRoot
    }
    internal enum DAVFileChangeEventType { DAVFileUnknownChange, DAVFileAdded, DAVFileDeleted, DAVFileModified }
    internal enum NCErrorCode { }

    internal struct NCString { }
    internal struct NCException { }
    internal struct INCService { }
    internal struct IInfoService { }
    internal struct INCCore { }
    internal struct INCDevicesManager { }
    internal struct INCNotifier { }
    internal struct StartupParams { }
    internal struct ServiceSpec { }
    internal struct DeviceSpec { }
    internal struct IMasterRegistrationStateListener { }
    internal struct IDeviceChangeListener { }
    internal struct NCSubscriptionData { }
    internal struct IDAVChangeListener { }
    internal struct IDAVProperty { }
    internal struct IDAVResource { }
    internal struct IDAVResourceInStream { }
    internal struct PropertyArray { }
    internal struct ResourceArray { }
    internal struct ServiceRecord { }
    internal struct DeviceRecord { }
    internal struct SubscriptionRecord { }
}

internal partial class Module1 {
    internal static unsafe EllemexConnect.NCString* ConstructNCString(EllemexConnect.NCString* e, char* text) {
        int length = 0;
        while (text[length] != '\0') {
            length++;
        }
        char* buffer = (char*)@new((uint)(length + 1) * 2u);
        for (int index = 0; index <= length; index++) {
            buffer[index] = text[index];
        }
        *(int*)e = length;
        *(int*)((byte*)e + 4) = (int)buffer;
        return e;
    }
    internal static unsafe EllemexConnect.NCString* ConstructNCString(EllemexConnect.NCString* e, EllemexConnect.NCString* i) {
        return ConstructNCString(e, GetNCStringBuffer(i));
    }
}
