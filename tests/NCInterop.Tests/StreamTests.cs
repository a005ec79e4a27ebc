/*
 * Drives the native IStream proxy over managed streams. Proxy zeroes a 12-byte proxy and stores
 * the stream's root at +4, and each test then calls Module1's stream functions on it. The tests
 * check the byte counts of reads and writes, how a null stream and thrown exceptions become
 * HRESULTs, the members that answer E_NOTIMPL outright, and GUID comparison.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public unsafe class StreamTests
{
    /// <summary>
    /// These are the COM E_FAIL and E_NOTIMPL HRESULTs; unchecked is needed because their top bit
    /// puts them above int.MaxValue.
    /// </summary>
    private const int Fail = unchecked((int) 0x80004005);
    private const int NotImplemented = unchecked((int) 0x80004001);

    private static IStreamCppPrxy* Proxy(Stream stream)
    {
        byte* proxy = Native.Alloc(12);
        Module1.CreateStreamRoot((StreamRoot*) (proxy + 4), stream);
        return (IStreamCppPrxy*) proxy;
    }

    [Fact]
    public void ReadAndWriteGoThroughTheStreamWithTheirCounts()
    {
        MemoryStream memory = new MemoryStream();
        IStreamCppPrxy* proxy = Proxy(memory);
        byte[] text = Encoding.ASCII.GetBytes("hello");
        byte[] back = new byte[8];
        uint count;
        fixed (byte* source = text)
        fixed (byte* target = back)
        {
            Assert.Equal(0, Module1.Write(proxy, source, 5u, &count));
            Assert.Equal(5u, count);
            Assert.Equal("hello", Encoding.ASCII.GetString(memory.ToArray()));
            // The write left the shared MemoryStream's position at 5, so without this reset the
            // reads would find no bytes.
            memory.Position = 0;
            Assert.Equal(0, Module1.Read(proxy, target, 3u, &count));
            Assert.Equal(3u, count);
            // Only 2 bytes remain after the first 3, so the count is 2 and the call still returns
            // 0; the last three bytes of back stay zero.
            Assert.Equal(0, Module1.Read(proxy, target + 3, 5u, &count));
            Assert.Equal(2u, count);
        }
        Assert.Equal("hello\0\0\0", Encoding.ASCII.GetString(back));
    }

    private class FailingStream : MemoryStream
    {
        private readonly Exception error;
        public FailingStream(Exception error) { this.error = error; }
        public override int Read(byte[] buffer, int offset, int count) { throw error; }
        public override void Write(byte[] buffer, int offset, int count) { throw error; }
    }

    [Fact]
    public void FailuresAnswerFailOrNotImplemented()
    {
        byte data = 0;
        uint count = 7;
        IStreamCppPrxy* empty = Proxy(null);
        Assert.Equal(Fail, Module1.Read(empty, &data, 1u, &count));
        Assert.Equal(Fail, Module1.Write(empty, &data, 1u, &count));
        // NotSupportedException, whether thrown by FailingStream or by the read-only MemoryStream
        // below, becomes E_NOTIMPL; an IOException, like a null stream, becomes E_FAIL.
        IStreamCppPrxy* unsupported = Proxy(new FailingStream(new NotSupportedException()));
        Assert.Equal(NotImplemented, Module1.Read(unsupported, &data, 1u, &count));
        Assert.Equal(NotImplemented, Module1.Write(Proxy(new MemoryStream(new byte[4], false)), &data, 1u, &count));
        IStreamCppPrxy* broken = Proxy(new FailingStream(new IOException()));
        Assert.Equal(Fail, Module1.Read(broken, &data, 1u, &count));
        Assert.Equal(Fail, Module1.Write(broken, &data, 1u, &count));
        // No failing call writes the count, so the 7 set at the start survives all six calls.
        Assert.Equal(7u, count);

        _ULARGE_INTEGER size = default;
        // These members answer E_NOTIMPL even with null arguments and a stream that throws.
        Assert.Equal(NotImplemented, Module1.CopyTo(broken, null, size, null, null));
        Assert.Equal(NotImplemented, Module1.Commit(broken, 0u));
        Assert.Equal(NotImplemented, Module1.Revert(broken));
        Assert.Equal(NotImplemented, Module1.LockRegion(broken, size, size, 0u));
        Assert.Equal(NotImplemented, Module1.UnlockRegion(broken, size, size, 0u));
        Assert.Equal(NotImplemented, Module1.Clone(broken, null));
    }

    [Fact]
    public void GuidsCompareByTheirSixteenBytes()
    {
        byte[] left = Guid.NewGuid().ToByteArray();
        byte[] right = (byte[]) left.Clone();
        fixed (byte* first = left)
        fixed (byte* second = right)
        {
            Assert.Equal(1, Module1.IsEqualGUID((_GUID*) first, (_GUID*) second));
            // Flipping one bit of the last byte must make the result 0, so the comparison reaches
            // all sixteen bytes.
            second[15] ^= 1;
            Assert.Equal(0, Module1.IsEqualGUID((_GUID*) first, (_GUID*) second));
        }
    }
}
