/*
 * Checks Module1's enum translations by name: each source member must come out as the target
 * member of the same name or, if the translation does not handle it, as a fixed fallback. Check
 * walks every member of the source enum, and Names builds the handled list from a prefix for enums
 * whose prefixed members all have a namesake.
 */
using EllemexConnect;
using System;
using System.Linq;
using Xunit;
using Core = EllemexConnect.Core;

public class TranslateTests
{
    // Each member named in handled maps to the member of the same name; every other member to the fallback.
    private static void Check<TFrom, TTo>(Func<TFrom, TTo> translate, TTo fallback, string handled)
    {
        // Comparing ToString results matches members by name, so the two enums' numeric values
        // need not agree; for ConnectionState, Connected must give Connected, and any member
        // outside the three names must give Unknown.
        string[] names = handled.Split(' ');
        foreach (TFrom value in Enum.GetValues(typeof(TFrom)))
        {
            string expected = names.Contains(value.ToString()) ? value.ToString() : fallback.ToString();
            Assert.Equal(expected, translate(value).ToString());
        }
    }

    private static string Names<T>(string prefix)
    {
        // For example, prefix "E" gives every member of DAVFileServiceMethodType that starts with
        // E, separated by spaces as Check splits them.
        return string.Join(" ", Enum.GetNames(typeof(T)).Where(name => name.StartsWith(prefix)));
    }

    [Fact]
    public void EveryMemberTranslatesToItsNamesake()
    {
        Check<Core.NCServiceSpec.ServiceType, ServiceType>(Module1.Translate, ServiceType.Unknown, "Undefined Master Proxy Device Local");
        Check<ServiceType, Core.NCServiceSpec.ServiceType>(Module1.Translate, Core.NCServiceSpec.ServiceType.Unknown, "Undefined Master Proxy Device Local");
        Check<DeviceType, Core.NCDeviceSpec.DeviceType>(Module1.Translate, Core.NCDeviceSpec.DeviceType.Undefined, "Undefined Service CppService NetService Controller");
        Check<Core.ConnectionState, ConnectionState>(Module1.Translate, ConnectionState.Unknown, "Connected Disconnected Connecting");
        Check<DAVFileServiceMethodType, Core.DAVFileServiceMethodType>(Module1.ToCoreMethodType, Core.DAVFileServiceMethodType.EUndefined, Names<DAVFileServiceMethodType>("E"));
        Check<Core.NCDAVPropertyTypes, DAVPropertyTypes>(Module1.ToNativePropertyType, DAVPropertyTypes.EBase64Binary, Names<Core.NCDAVPropertyTypes>("E"));
        Check<Core.NCDeviceSpec.DeviceType, DeviceType>(Module1.ToNativeDeviceType, DeviceType.EAny, "EAny EBDD EDVD ELocal EONL");
        Check<DAVFileChangeEventType, Core.DAVFileChangeEventType>(Module1.ToCoreType, Core.DAVFileChangeEventType.DAVFileUnknownChange, Names<DAVFileChangeEventType>("DAVFile"));
        Check<DAVPropertyTypes, Core.NCDAVPropertyTypes>(Module1.ToCoreType, Core.NCDAVPropertyTypes.DAVProp_ResourceType, Names<DAVPropertyTypes>("DAVP"));
    }

    // Only the translations that handle every member of their enum: the others fall back in the test above.
    [Fact]
    public void ValuesOutsideTheEnumFallBack()
    {
        // A value of 99 cast into the enum must still reach the fallback rather than throw.
        Assert.Equal(ConnectionState.Unknown, Module1.Translate((Core.ConnectionState) 99));
        Assert.Equal(Core.DAVFileServiceMethodType.EUndefined, Module1.ToCoreMethodType((DAVFileServiceMethodType) 99));
        Assert.Equal(Core.DAVFileChangeEventType.DAVFileUnknownChange, Module1.ToCoreType((DAVFileChangeEventType) 99));
    }
}
