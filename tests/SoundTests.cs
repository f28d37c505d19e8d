/*
 * Builds small WAVE files in memory and checks that the module's reader returns the format, reads
 * no more than the data chunk, and rejects a file that is not RIFF/WAVE. It then loads a real
 * sound, plays it, stops it and releases it, checking the DirectSound buffer status at each step.
 */
using System.IO;
using System.Text;
using Xunit;

public unsafe class SoundTests
{
    /// <summary>
    /// Writes mono 8-bit 8000 Hz PCM. The RIFF size is 36 (4 for WAVE, 24 for fmt, 8 for the data
    /// header) plus the data plus 12 for the trailing junk chunk; for 10 bytes that is 58.
    /// </summary>
    static byte[] Wave(byte[] data)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + data.Length + 12);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(8000);
        w.Write(8000);
        w.Write((short)1);
        w.Write((short)8);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(data.Length);
        w.Write(data);
        // a chunk after the data that a read must not reach
        w.Write(Encoding.ASCII.GetBytes("junk"));
        w.Write(4);
        w.Write(0xEEEEEEEE);
        return s.ToArray();
    }

    [Fact]
    public void WaveSoundReadReadsTheFormatAndOnlyTheDataChunk()
    {
        File.WriteAllBytes("t.wav", Wave(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }));
        byte* reader = stackalloc byte[sizeof(CWaveSoundRead)];
        byte* buf = stackalloc byte[100];
        uint read;
        Module.InitWaveSoundRead((CWaveSoundRead*)reader);
        fixed (byte* name = "t.wav\0"u8)
        {
            Assert.Equal(0, Module.OpenWaveSoundRead((CWaveSoundRead*)reader, (sbyte*)name));
        }
        byte* format = *(byte**)reader;
        Assert.Equal(new[] { 1, 1, 8000, 8000, 1, 8 }, new[] { *(short*)format, *(short*)(format + 2), *(int*)(format + 4), *(int*)(format + 8), *(short*)(format + 12), *(short*)(format + 14) });
        // A 100-byte read returns only the 10 data bytes because the chunk's remaining size counts
        // down, and the next read gets 0.
        Assert.Equal(0, Module.ReadWaveSoundRead((CWaveSoundRead*)reader, 100u, buf, &read));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, new System.Span<byte>(buf, (int)read).ToArray());
        Module.ReadWaveSoundRead((CWaveSoundRead*)reader, 100u, buf, &read);
        Assert.Equal(0u, read);
        // After a reset, reading starts again at the first data byte, so a 4-byte read gets 1 to
        // 4.
        Assert.Equal(0, Module.ResetWaveSoundRead((CWaveSoundRead*)reader));
        Module.ReadWaveSoundRead((CWaveSoundRead*)reader, 4u, buf, &read);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, new System.Span<byte>(buf, (int)read).ToArray());
        Module.ReleaseWaveSoundRead((CWaveSoundRead*)reader);
    }

    [Fact]
    public void AFileThatIsNotRiffWaveFails()
    {
        byte[] file = Wave(new byte[4]);
        // Byte 8 is the first letter of WAVE, so the form type no longer matches and the format
        // pointer stays null.
        file[8] = (byte)'X';
        File.WriteAllBytes("bad.wav", file);
        byte* reader = stackalloc byte[sizeof(CWaveSoundRead)];
        Module.InitWaveSoundRead((CWaveSoundRead*)reader);
        fixed (byte* name = "bad.wav\0"u8)
        {
            Assert.Equal(unchecked((int)0x80004005), Module.OpenWaveSoundRead((CWaveSoundRead*)reader, (sbyte*)name));
        }
        Assert.True(*(void**)reader == null);
    }

    /// <summary>
    /// Calls GetStatus through slot 9 and keeps bit 0, DSBSTATUS_PLAYING.
    /// </summary>
    static uint Status(CSound* sound)
    {
        uint status;
        void* buffer = *(void**)sound;
        ((delegate* unmanaged[Stdcall]<void*, uint*, int>)Module.Vt(buffer, 9))(buffer, &status);
        return status & 1u;
    }

    [Fact]
    public void ASoundPlaysStopsAndIsReleased()
    {
        CSound* sound = (CSound*)Module.Alloc((uint)sizeof(CSound));
        fixed (byte* name = "data\\se.wav\0"u8)
        {
            Assert.Equal(0, Module.LoadSound(sound, (sbyte*)name));
        }
        Module.wb(sound, 0, true);
        Assert.Equal(1u, Status(sound));
        Module.wc(sound);
        Assert.Equal(0u, Status(sound));
        Module.wd(sound);
        Assert.True(*(void**)sound == null);
        // wd has already released and cleared the buffer, so only the CSound block is left to
        // free.
        Module.delete(sound);
    }
}
