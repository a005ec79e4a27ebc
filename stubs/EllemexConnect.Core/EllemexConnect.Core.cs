// Stand-in for the managed core, EllemexConnect.Core: only the types and members that NCInterop uses,
// and the factories that its proxies call, with the plain classes they return.
using System;

namespace EllemexConnect.Core
{
    public enum ConnectionState { Connected, Disconnected, Connecting }

    public enum DAVFileServiceMethodType
    {
        EUndefined, EAuthenticate, ECopyResource, ECreateResource, ECreateResourceInStream, ECreateResourceOutStream,
        ECreateResources, ECreateResourcesInStreams, ECreateResourcesOutStreams, EDeleteResource, EDeleteResources,
        EGetResource, EGetResourceInStream
    }

    public enum NCDAVPropertyTypes
    {
        EBase64Binary, EBoolean, EByte, EChar, EDateTime, EDateTimeTz, EDecimal, EFloat, EInt, ELong, ENCString, EShort,
        EUri, EView, EDouble, ELockDiscovery, EActiveLock, EMultiStatus, EResponse, EDAVResourceType, ELockHandle,
        ESupportedLock,
        DAVProp_ResourceType, DAVProp_CreationDate, DAVProp_DisplayName, DAVProp_ContentLength, DAVProp_ContentLanguage,
        DAVProp_ContentType, DAVProp_ETag, DAVProp_LastModified, DAVProp_CreatorDisplayName, DAVProp_Comment,
        DAVProp_OverwriteProtected, DAVProp_PreferedCommandScope, DAVProp_MSData_Blob, DAVProp_FolderChildCount,
        DAVProp_FolderTreeChildCount, DAVProp_ReadOnly, DAVP_ND_ActivePath, DAVP_ND_ActiveState, DAVP_ND_UserIdentifier,
        DAVP_ND_DeviceName, DAVP_ND_Cookie, DAVProp_DAVFSRoot
    }

    public enum DAVFileChangeEventType { DAVFileUnknownChange, DAVFileAdded, DAVFileDeleted, DAVFileModified }

    public class NCServiceSpec
    {
        public enum ServiceType { Undefined, Master, Proxy, Device, Local, Unknown }
    }

    public class NCDeviceSpec
    {
        public enum DeviceType { Undefined, Service, CppService, NetService, Controller, EAny, EBDD, EDVD, ELocal, EONL }
    }

    public interface INCService { }

    public interface INCInfoService { }

    public interface INCDevicesManager { }

    public interface INCNotifier { }

    public interface INCCore
    {
        INCDevicesManager GetDevicesManager();
        INCNotifier GetNotifier();
    }

    public interface INCSubscriber { }

    public interface IDAVFileService { }

    public interface INCDAVProperty
    {
        NCDAVPropertyTypes Type { get; }
    }

    public interface IDAVResource { }

    public interface IDAVResourceInStream { }

    public interface IDAVResourceOutStream { }

    public interface IDAVChangeListener { }

    public class NCCoreException : Exception { }

    public static class NCInfoServiceFactory
    {
        public static INCService CreateInfoService() { return new NCInfoService(); }

        public static INCInfoService CreateInfoServiceClient(string deviceId, INCCore core)
        {
            return new NCInfoServiceClient(deviceId, core);
        }
    }

    public class NCInfoService : INCService { }

    public class NCInfoServiceClient : INCInfoService
    {
        public NCInfoServiceClient(string deviceId, INCCore core) { DeviceId = deviceId; Core = core; }
        public string DeviceId { get; }
        public INCCore Core { get; }
    }

    public static class NCCoreFactory
    {
        public static INCCore CreateNCCore() { return new NCCore(); }
    }

    public class NCCore : INCCore
    {
        private readonly INCDevicesManager devicesManager = new NCDevicesManager();
        private readonly INCNotifier notifier = new NCNotifier();

        public INCDevicesManager GetDevicesManager() { return devicesManager; }
        public INCNotifier GetNotifier() { return notifier; }
    }

    public class NCDevicesManager : INCDevicesManager { }

    public class NCNotifier : INCNotifier { }
}
