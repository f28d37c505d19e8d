unsafe partial class Module
{
    const int FOURCC_RIFF = 0x46464952;
    const int FOURCC_WAVE = 0x45564157;
    const int FOURCC_FMT = 0x20746D66;

    public static IDirectSound8* lpDS;

    /// <summary>
    /// Descends into the RIFF/WAVE chunk and reads its fmt chunk into a WAVEFORMATEX made with new.
    /// MMCKINFO: ckid 0, cksize 4, fccType 8.
    /// </summary>
    public static int ReadMMIO(HMMIO__* hmmio, _MMCKINFO* pckInRIFF, tWAVEFORMATEX** ppwfxInfo)
    {
        *ppwfxInfo = null;
        if (mmioDescend(hmmio, pckInRIFF, null, 0u) != 0u || *(int*)pckInRIFF != FOURCC_RIFF || *(int*)((byte*)pckInRIFF + 8) != FOURCC_WAVE)
        {
            return E_FAIL;
        }
        _MMCKINFO ckIn = default;
        *(int*)&ckIn = FOURCC_FMT;
        // PCMWAVEFORMAT is 16 bytes; cbSize stays 0
        if (mmioDescend(hmmio, &ckIn, pckInRIFF, MMIO_FINDCHUNK) != 0u || *(uint*)((byte*)&ckIn + 4) < 16u)
        {
            return E_FAIL;
        }
        tWAVEFORMATEX* format = (tWAVEFORMATEX*)Alloc((uint)sizeof(tWAVEFORMATEX));
        if (mmioRead(hmmio, (sbyte*)format, 16) != 16 || mmioAscend(hmmio, &ckIn, 0u) != 0u)
        {
            delete(format);
            return E_FAIL;
        }
        *ppwfxInfo = format;
        return 0;
    }

    /// <summary>
    /// Reads at most cbRead bytes and never past the data chunk, whose cksize (offset 4) counts
    /// down what is left. MMIOINFO: pchNext 28, pchEndRead 32.
    /// </summary>
    public static int WaveReadFile(HMMIO__* hmmio, uint cbRead, byte* pbDest, _MMCKINFO* pckIn, uint* cbActualRead)
    {
        _MMIOINFO info;
        byte* i = (byte*)&info;
        *cbActualRead = 0u;
        if (mmioGetInfo(hmmio, &info, 0u) != 0u)
        {
            return E_FAIL;
        }
        uint* left = (uint*)((byte*)pckIn + 4);
        uint size = cbRead < *left ? cbRead : *left;
        *left -= size;
        for (uint n = 0; n < size; n++)
        {
            if (*(byte**)(i + 28) == *(byte**)(i + 32))
            {
                // MMIO_READ
                if (mmioAdvance(hmmio, &info, 0u) != 0u || *(byte**)(i + 28) == *(byte**)(i + 32))
                {
                    return E_FAIL;
                }
            }
            pbDest[n] = **(byte**)(i + 28);
            (*(byte**)(i + 28))++;
        }
        if (mmioSetInfo(hmmio, &info, 0u) != 0u)
        {
            return E_FAIL;
        }
        *cbActualRead = size;
        return 0;
    }

    public static int InitDirectSound()
    {
        fixed (IDirectSound8** ds = &lpDS)
        {
            int hr = DirectSoundCreate8(null, ds, null);
            if (hr < 0)
            {
                return hr;
            }
        }
        // SetCooperativeLevel, DSSCL_PRIORITY
        return ((delegate* unmanaged[Stdcall]<IDirectSound8*, HWND__*, uint, int>)Vt(lpDS, 6))(lpDS, hWnd, 2u);
    }

    /// <summary>
    /// Fills a CSound with a buffer holding the whole data chunk of a .wav file. A file that does
    /// not load leaves the slot null.
    /// </summary>
    public static int LoadSound(CSound* sound, sbyte* fname)
    {
        byte* wave = stackalloc byte[sizeof(CWaveSoundRead)];
        CWaveSoundRead* reader = InitWaveSoundRead((CWaveSoundRead*)wave);
        *(IDirectSoundBuffer**)sound = null;
        int hr = lpDS == null ? E_FAIL : OpenWaveSoundRead(reader, fname);
        if (hr >= 0)
        {
            // DSBUFFERDESC: size, DSBCAPS_GLOBALFOCUS, data chunk size (cksize at 8 + 4), format
            int* desc = stackalloc int[9] { 36, 0x8000, *(int*)(wave + 12), 0, *(int*)wave, 0, 0, 0, 0 };
            hr = ((delegate* unmanaged[Stdcall]<IDirectSound8*, int*, IDirectSoundBuffer**, void*, int>)Vt(lpDS, 3))(lpDS, desc, (IDirectSoundBuffer**)sound, null);
        }
        IDirectSoundBuffer* buffer = *(IDirectSoundBuffer**)sound;
        byte* data = null;
        uint size = 0, read;
        // Lock the whole buffer, fill it, Unlock
        if (hr >= 0 && (hr = ((delegate* unmanaged[Stdcall]<IDirectSoundBuffer*, uint, uint, byte**, uint*, void*, void*, uint, int>)Vt(buffer, 11))(buffer, 0u, 0u, &data, &size, null, null, 2u)) >= 0)
        {
            hr = ReadWaveSoundRead(reader, size, data, &read);
            ((delegate* unmanaged[Stdcall]<IDirectSoundBuffer*, byte*, uint, void*, uint, int>)Vt(buffer, 19))(buffer, data, size, null, 0u);
        }
        ReleaseWaveSoundRead(reader);
        if (hr < 0)
        {
            wd(sound);
        }
        return hr;
    }

    public static void wb(CSound* sound, int position, bool loop)
    {
        IDirectSoundBuffer* buffer = *(IDirectSoundBuffer**)sound;
        if (buffer != null)
        {
            // SetCurrentPosition, then Play with DSBPLAY_LOOPING when asked
            ((delegate* unmanaged[Stdcall]<IDirectSoundBuffer*, uint, int>)Vt(buffer, 13))(buffer, (uint)position);
            ((delegate* unmanaged[Stdcall]<IDirectSoundBuffer*, uint, uint, uint, int>)Vt(buffer, 12))(buffer, 0u, 0u, loop ? 1u : 0u);
        }
    }

    public static void wc(CSound* sound)
    {
        IDirectSoundBuffer* buffer = *(IDirectSoundBuffer**)sound;
        if (buffer != null)
        {
            ((delegate* unmanaged[Stdcall]<IDirectSoundBuffer*, int>)Vt(buffer, 18))(buffer);
        }
    }

    public static void wd(CSound* sound)
    {
        Release(*(IDirectSoundBuffer**)sound);
        *(IDirectSoundBuffer**)sound = null;
    }
}
