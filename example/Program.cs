// Plays the native host that loads NCInterop: creates the core, asks it twice for its devices manager
// and its notifier, creates an info-service client for a device id, and writes then reads text
// through an IStream proxy over a MemoryStream.
using EllemexConnect;
using System;
using System.IO;
using System.Text;
using Core = EllemexConnect.Core;

internal static class Program
{
    private unsafe static int Main(string[] args)
    {
        // Takes exactly two arguments, the device id and the text to send through the stream. Any
        // other count prints usage and returns 2.
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: NCInterop.Example DEVICE TEXT");
            return 2;
        }
        // 112 bytes is the size of the parameter block that the core proxy copies. It is zeroed
        // byte by byte so that the core receives all-zero parameters rather than whatever the
        // allocation held.
        byte* parameters = (byte*) Module1.@new(112u);
        for (int offset = 0; offset < 112; offset++)
        {
            parameters[offset] = 0;
        }
        NCCoreCppPrxy* core = (NCCoreCppPrxy*) Module1.CreateNCCore((StartupParams*) parameters);
        // Each getter is called twice so the output shows whether repeated calls return the same
        // proxy. The int casts assume 32-bit pointers.
        Console.WriteLine("devices manager: 0x{0:x8}, again: 0x{1:x8}", (int) Module1.GetDevicesManager(core), (int) Module1.GetDevicesManager(core));
        Console.WriteLine("notifier:        0x{0:x8}, again: 0x{1:x8}", (int) Module1.GetNotifier(core), (int) Module1.GetNotifier(core));

        NCString* deviceid = (NCString*) Module1.@new(8u);
        // The string stays pinned only during construction, because ConstructNCString copies the
        // characters into a buffer of its own.
        fixed (char* chars = args[0])
        {
            Module1.ConstructNCString(deviceid, chars);
        }
        InfoServiceCppPrxy* client = (InfoServiceCppPrxy*) Module1.CreateInfoServiceClient(deviceid, (INCCore*) core);
        // The client proxy's root sits at +4, after its vtable slot; the managed client object is
        // read back out of it.
        Core.NCInfoServiceClient info = (Core.NCInfoServiceClient) Module1.GetInfoServiceRoot((InfoServiceRoot*) ((byte*) client + 4));
        Console.WriteLine("info-service client for device: " + info.DeviceId);

        IStreamCppPrxy* stream = (IStreamCppPrxy*) Module1.@new(12u);
        MemoryStream memory = new MemoryStream();
        Module1.CreateStreamRoot((StreamRoot*) ((byte*) stream + 4), memory);
        byte[] text = Encoding.UTF8.GetBytes(args[1]);
        uint count;
        fixed (byte* bytes = text)
        {
            Module1.Write(stream, bytes, (uint) text.Length, &count);
            // Rewinds so that the read starts at the bytes just written. Clearing the array means
            // any text printed afterwards can only have come back from the stream.
            memory.Position = 0;
            Array.Clear(text, 0, text.Length);
            Module1.Read(stream, bytes, (uint) text.Length, &count);
        }
        // count holds the byte total that Read reported, so only those bytes are decoded.
        Console.WriteLine("read back through the stream: " + Encoding.UTF8.GetString(text, 0, (int) count));
        return 0;
    }
}
