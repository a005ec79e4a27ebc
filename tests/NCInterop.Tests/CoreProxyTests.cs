/*
 * Checks the core, info-service and client proxies from the managed side. Each test makes native
 * proxies through Module1 in memory from Native.Alloc, reads the managed objects back out of the
 * roots at +4, and compares them with what the managed core and factories return.
 */
using EllemexConnect;
using System;
using System.Threading;
using Xunit;
using Core = EllemexConnect.Core;

public unsafe class CoreProxyTests
{
    private static NCCoreCppPrxy* CreateCore(byte* parameters)
    {
        return (NCCoreCppPrxy*) Module1.CreateNCCore((StartupParams*) parameters);
    }

    [Fact]
    public void CoreKeepsItsParamsAndHandsOutOneManagerAndNotifier()
    {
        byte* parameters = Native.Alloc(112);
        for (int offset = 0; offset < 112; offset++)
        {
            // Fills bytes 1 through 112 with distinct values, so a copy that skipped or shifted
            // any 4-byte word fails the byte-by-byte check below.
            parameters[offset] = (byte) (offset + 1);
        }
        NCCoreCppPrxy* core = CreateCore(parameters);
        Core.INCCore managed = Module1.GetCore(core);
        Assert.IsType<Core.NCCore>(managed);
        byte* copy = (byte*) Module1.GetStartupParams(core);
        // A different address shows the core keeps a copy of the parameters rather than the
        // caller's pointer.
        Assert.NotEqual((IntPtr) parameters, (IntPtr) copy);
        for (int offset = 0; offset < 112; offset++)
        {
            Assert.Equal(parameters[offset], copy[offset]);
        }

        INCDevicesManager* manager = Module1.GetDevicesManager(core);
        // Both calls must return the same pointer: the proxy is made once and then reused.
        Assert.Equal((IntPtr) manager, (IntPtr) Module1.GetDevicesManager(core));
        // The manager proxy's root holds the very object the managed core hands out, not a wrapper
        // or a copy.
        Assert.Same(managed.GetDevicesManager(), Module1.GetDevicesManagerRoot((DevicesManagerRoot*) ((byte*) manager + 4)));
        INCNotifier* notifier = Module1.GetNotifier(core);
        Assert.Equal((IntPtr) notifier, (IntPtr) Module1.GetNotifier(core));
        Assert.Same(managed.GetNotifier(), Module1.GetNotifier((NotifierRoot*) ((byte*) notifier + 4)));
    }

    private class EmptyCore : Core.INCCore
    {
        public Core.INCDevicesManager GetDevicesManager() { return null; }
        public Core.INCNotifier GetNotifier() { return null; }
    }

    [Fact]
    public void CoreWithoutManagerOrNotifierGivesNullAndReleasesTheMutex()
    {
        NCCoreCppPrxy* core = CreateCore(Native.Alloc(112));
        // Swaps in a core whose getters return null; the proxy getters must then give null
        // pointers too.
        Module1.AssignCoreRoot((CoreRoot*) ((byte*) core + 4), new EmptyCore());
        Assert.True(Module1.GetDevicesManager(core) == null);
        Assert.True(Module1.GetNotifier(core) == null);
        // A Win32 mutex can be re-entered by the thread that owns it, so only a different thread
        // would block on a mutex the null path left held. Join's 10-second limit turns such a
        // block into a failure instead of a hang, and IsBackground keeps a stuck thread from
        // holding the process open.
        Module1.AssignCoreRoot((CoreRoot*) ((byte*) core + 4), new Core.NCCore());
        bool found = false;
        Thread other = new Thread(() => found = Module1.GetNotifier(core) != null) { IsBackground = true };
        other.Start();
        Assert.True(other.Join(10000) && found);
    }

    [Fact]
    public void InfoServiceAndClientProxiesHoldTheFactorysObjects()
    {
        Assert.IsType<Core.NCInfoService>(Module1.GetService((NCServiceCppPrxy*) Module1.CreateInfoService()));

        NCCoreCppPrxy* core = CreateCore(Native.Alloc(112));
        // 8 bytes: the NCString's length and its buffer pointer.
        NCString* deviceid = (NCString*) Native.Alloc(8);
        fixed (char* chars = "dev-7")
        {
            Module1.ConstructNCString(deviceid, chars);
        }
        InfoServiceCppPrxy* client = (InfoServiceCppPrxy*) Module1.CreateInfoServiceClient(deviceid, (INCCore*) core);
        Core.NCInfoServiceClient managed = (Core.NCInfoServiceClient) Module1.GetInfoServiceRoot((InfoServiceRoot*) ((byte*) client + 4));
        Assert.Equal("dev-7", managed.DeviceId);
        // The client keeps the same managed core that sits in the core proxy's root.
        Assert.Same(Module1.GetCore(core), managed.Core);
    }
}
