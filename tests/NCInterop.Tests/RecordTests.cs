/*
 * Checks the native record helpers on zeroed blocks from Native.Alloc, with fields written by hand
 * at the offsets the helpers read. Each test calls a Module1 helper and then reads its result or
 * the raw memory: root slots holding a managed object, reference counts and fields, DAV proxies,
 * the exception's text, the char pointer owner and logic_error's message. Offsets assume 4-byte
 * pointers.
 */
using EllemexConnect;
using System;
using System.Runtime.InteropServices;
using Xunit;
using Core = EllemexConnect.Core;

public unsafe class RecordTests
{
    [Fact]
    public void RootKeepsReplacesAndReleasesItsObject()
    {
        // Assert.Same shows that Get returns the stored object itself, and after Free the slot
        // reads 0.
        InfoServiceRoot* root = (InfoServiceRoot*) Native.Alloc(4);
        Core.INCInfoService first = new Core.NCInfoServiceClient("first", null);
        Core.INCInfoService second = new Core.NCInfoServiceClient("second", null);
        Module1.InitInfoServiceRoot(root, first);
        Assert.Same(first, Module1.GetInfoServiceRoot(root));
        Module1.AssignInfoServiceRoot(root, second);
        Assert.Same(second, Module1.GetInfoServiceRoot(root));
        Module1.FreeInfoServiceRoot(root);
        Assert.Equal(0, *(int*) root);
    }

    [Fact]
    public void RecordsCountTheirReferencesNativelyAndReadTheirFields()
    {
        // +4 the count, +8 a state, cookie or item count, +12 a spec, data or items pointer.
        byte* record = Native.Alloc(16);
        *(int*) (record + 8) = 3;
        *(int*) (record + 12) = 0x5000;
        // All six helpers increment the one int at record + 4, so the counts run from 1 to 6
        // across the calls.
        Assert.Equal(1, Module1.AddServiceRef((ServiceRecord*) record));
        Assert.Equal(2, Module1.AddDeviceRef((DeviceRecord*) record));
        Assert.Equal(3, Module1.AddRef((SubscriptionRecord*) record));
        Assert.Equal(4, Module1.AddPropertyArrayRef((PropertyArray*) record));
        Assert.Equal(5, Module1.AddResourceArrayRef((ResourceArray*) record));
        Assert.Equal(6u, Module1.AddRef((IStreamCppPrxy*) (record - 4))); // a stream proxy counts at +8

        // The 3 at +8 serves as state, cookie and item count, and 0x5000 at +12 as every pointer;
        // that pointer is only compared, so the getters return it without reading through it.
        Assert.Equal(3, Module1.GetServiceState((ServiceRecord*) record));
        Assert.Equal(3, Module1.GetDeviceState((DeviceRecord*) record));
        Assert.Equal(3, Module1.GetCookie((SubscriptionRecord*) record));
        Assert.Equal(3, Module1.PropertyArrayCount((PropertyArray*) record));
        Assert.Equal(3, Module1.ResourceArrayCount((ResourceArray*) record));
        Assert.Equal(0x5000, (int) Module1.GetServiceSpec((ServiceRecord*) record));
        Assert.Equal(0x5000, (int) Module1.GetDeviceSpec((DeviceRecord*) record));
        Assert.Equal(0x5000, (int) Module1.GetSubscriptionData((SubscriptionRecord*) record));
        Assert.Equal(0x5000, (int) Module1.PropertyArrayItems((PropertyArray*) record));
        Assert.Equal(0x5000, (int) Module1.ResourceArrayItems((ResourceArray*) record));
    }

    private class FileService : Core.IDAVFileService { }

    private class Property : Core.INCDAVProperty
    {
        public Core.NCDAVPropertyTypes Type { get { return Core.NCDAVPropertyTypes.ELockHandle; } }
    }

    [Fact]
    public void DavProxiesHandOnTheirManagedPropertyAndFileService()
    {
        // The proxy keeps its root at +4, and the managed ELockHandle comes back as the native
        // member of the same name.
        byte* property = Native.Alloc(8);
        Module1.InitPropertyRoot((PropertyRoot*) (property + 4), new Property());
        Assert.Equal(DAVPropertyTypes.ELockHandle, Module1.GetPropertyType((DAVPropertyCppPrxy*) property));

        byte* service = Native.Alloc(8);
        FileService files = new FileService();
        Module1.InitFileServiceRoot((FileServiceRoot*) (service + 4), files);
        Assert.Same(files, Module1.GetFileService((DAVFileServiceCppPrxy*) service));
    }

    [Fact]
    public void ExceptionKeepsItsCodeAndItsOwnCopyOfTheText()
    {
        // The code sits at +0, then an NCString at +4 whose first word is the length, 14 for this
        // text.
        NCException* error = (NCException*) Native.Alloc(12);
        fixed (char* text = "no such device")
        {
            Module1.ConstructNCException(error, (NCErrorCode) 7, text);
            // The literal is pinned, and the exception's buffer must not be that address.
            Assert.True(Module1.GetNCStringBuffer((NCString*) ((byte*) error + 4)) != text);
        }
        NCException* copy = (NCException*) Native.Alloc(12);
        Module1.ConstructNCException(copy, error);
        foreach (IntPtr exception in new[] { (IntPtr) error, (IntPtr) copy })
        {
            Assert.Equal(7, *(int*) exception);
            Assert.Equal(14, *(int*) ((byte*) exception + 4));
            Assert.Equal("no such device", new string(Module1.GetNCStringBuffer((NCString*) ((byte*) exception + 4))));
        }
        // The words at +8 differ, so the copy does not reuse the original's value there.
        Assert.NotEqual(*(int*) ((byte*) error + 8), *(int*) ((byte*) copy + 8));
    }

    [Fact]
    public void CharPointerOwnerHandsItsPointerOver()
    {
        std.CharPtr* owner = (std.CharPtr*) Native.Alloc(4);
        sbyte* text = (sbyte*) Native.Alloc(4);
        Module1.ConstructCharPtr(owner, text);
        Assert.True(Module1.GetCharPtr(owner) == text);
        // Release returns the pointer and leaves null behind, so destroying the owner afterwards
        // leaves the buffer for the test to delete.
        Assert.True(Module1.ReleaseCharPtr(owner) == text);
        Assert.True(Module1.GetCharPtr(owner) == null);
        Module1.DestroyCharPtr(owner);
        Module1.delete(text);
    }

    [Fact]
    public void LogicErrorWhatReadsAShortAndALongMessage()
    {
        // The message string at +12: +4 its 16-byte buffer or a pointer, +20 its size, +24 its capacity.
        byte* error = Native.Alloc(40);
        byte* message = error + 12;
        // A capacity of 15 keeps 'bad' inline in the 16-byte buffer, where what() reads it.
        Marshal.Copy(new byte[] { (byte) 'b', (byte) 'a', (byte) 'd', 0 }, 0, (IntPtr) (message + 4), 4);
        *(int*) (message + 20) = 3;
        *(int*) (message + 24) = 15;
        Assert.Equal("bad", Marshal.PtrToStringAnsi((IntPtr) Module1.LogicErrorWhat((std.logic_error*) error)));

        // A capacity of 47, above 15, with a size of 41, makes the buffer's first word a pointer
        // to the text, which what() follows.
        string longer = "a message of more than fifteen characters";
        *(int*) (message + 4) = (int) Marshal.StringToHGlobalAnsi(longer);
        *(int*) (message + 20) = longer.Length;
        *(int*) (message + 24) = 47;
        Assert.Equal(longer, Marshal.PtrToStringAnsi((IntPtr) Module1.LogicErrorWhat((std.logic_error*) error)));
    }
}
