/*
 * Declares the native Win32, C runtime, Direct3D 9, D3DX, DirectSound and WinMM entry points the
 * program calls, and adds small pointer-based helpers built on them. The helpers treat vectors and
 * matrices as raw float arrays and reach into character, frame, box and wave-reader blocks through
 * fixed byte offsets, handing most of the real work to other members of this partial class. Wave
 * loading has a set order: OpenWaveSoundRead opens the file through WaveOpenFile and then
 * ResetWaveSoundRead moves to the data chunk; after that ReadWaveSoundRead reads from it, and
 * CloseWaveSoundRead or ReleaseWaveSoundRead ends it. Frame trees are walked recursively through
 * the mesh-container, sibling and child pointers at offsets 68, 72 and 76. Callers must pass
 * pointers to blocks at least as large as the highest offset each helper touches.
 */
using System.Runtime.InteropServices;
using System.Security;

unsafe partial class Module
{
    /// <summary>
    /// Generic failure HRESULT. The wave and frame helpers here return it, and every caller in this
    /// file treats any negative result as failure.
    /// </summary>
    const int E_FAIL = unchecked((int)0x80004005);
    /// <summary>
    /// mmioOpenA flag that makes WinMM allocate its own I/O buffer for the file; WaveOpenFile
    /// passes it.
    /// </summary>
    const uint MMIO_ALLOCBUF = 0x00010000;
    /// <summary>
    /// mmioDescend flag that searches forward for a chunk whose id matches the one already stored
    /// in the chunk info passed in.
    /// </summary>
    const uint MMIO_FINDCHUNK = 0x0010;
    /// <summary>
    /// Origin for mmioSeek: the offset is counted from the start of the file.
    /// </summary>
    const int SEEK_SET = 0;
    /// <summary>
    /// Chunk id that WaveStartDataRead writes into the first field of the chunk info before
    /// searching with MMIO_FINDCHUNK.
    /// </summary>
    const int FOURCC_DATA = 0x61746164;

    // Methods
    [DllImport("MSVCRT.dll", EntryPoint = "_endthreadex", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _endthreadex(uint _Code);
    /// <summary>
    /// Imports marked SetLastError = true, like this one, let Marshal.GetLastWin32Error report the
    /// Win32 error right after a failing call. For imports without the flag, that value is not
    /// updated.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "AdjustWindowRect", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int AdjustWindowRect(tagRECT* lpRect, uint dwStyle, int bMenu);
    /// <summary>
    /// Double-precision import. The float wrappers atan2f and atan2(float, float) below route
    /// through it.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "atan2", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double atan2(double _Y, double _X);
    /// <summary>
    /// NameCut uses this to step one character at a time, which is two bytes for a double-byte
    /// character in the active ANSI code page.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "CharNextA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* CharNextA(sbyte* _Str);
    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int CloseHandle(void* hObject);
    [DllImport("USER32.dll", EntryPoint = "CreateWindowExA", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HWND__* CreateWindowExA(uint dwExStyle, sbyte* lpClassName, sbyte* lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, HWND__* hWndParent, HMENU__* hMenu, HINSTANCE__* hInstance, void* lpParam);
    [DllImport("MSVCRT.dll", EntryPoint = "??3@YAXPAX@Z", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* p);
    [DllImport("USER32.dll", EntryPoint = "DefWindowProcA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DefWindowProcA(HWND__* hWnd, uint uMsg, uint wParam, int lParam);
    [DllImport("USER32.dll", EntryPoint = "DispatchMessageA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DispatchMessageA(tagMSG* lpMsg);
    /// <summary>
    /// Returns an HRESULT and writes the device interface through ppDS8 only on success.
    /// </summary>
    [DllImport("DSOUND.dll", EntryPoint = "DirectSoundCreate8", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int DirectSoundCreate8(_GUID* pcGuidDevice, IDirectSound8** ppDS8, IUnknown* pUnkOuter);
    [DllImport("D3D9.dll", EntryPoint = "Direct3DCreate9", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern IDirect3D9* Direct3DCreate9(uint SDKVersion);
    /// <summary>
    /// GetMessageA blocks until a message arrives. PeekMessageA below returns at once, and its
    /// wRemoveMsg argument decides whether the message is taken off the queue.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "GetMessageA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetMessageA(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
    [DllImport("USER32.dll", EntryPoint = "PeekMessageA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int PeekMessageA(tagMSG* lpMsg, HWND__* hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);
    /// <summary>
    /// Returns nDefault when the section or key is missing from the INI file.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "GetPrivateProfileIntA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetPrivateProfileIntA(sbyte* lpAppName, sbyte* lpKeyName, int nDefault, sbyte* lpFileName);
    [DllImport("COMDLG32.dll", EntryPoint = "GetOpenFileNameA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int GetOpenFileNameA(tagOFNA* lpofn);
    [DllImport("USER32.dll", EntryPoint = "GetDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HDC__* GetDC(HWND__* hWnd);
    [DllImport("KERNEL32.dll", EntryPoint = "GetCurrentDirectoryA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentDirectoryA(uint nBufferLength, sbyte* lpBuffer);
    /// <summary>
    /// The high bit of the result is set while the key is held down at the moment of the call.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "GetAsyncKeyState", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern short GetAsyncKeyState(int vKey);
    [DllImport("KERNEL32.dll", EntryPoint = "GetFileAttributesA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetFileAttributesA(sbyte* lpFileName);
    [DllImport("GDI32.dll", EntryPoint = "GetStockObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* GetStockObject(int fnObject);
    [DllImport("USER32.dll", EntryPoint = "LoadCursorA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HICON__* LoadCursorA(HINSTANCE__* hInstance, sbyte* lpCursorName);
    [DllImport("USER32.dll", EntryPoint = "LoadIconA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HICON__* LoadIconA(HINSTANCE__* hInstance, sbyte* lpIconName);
    [DllImport("KERNEL32.dll", EntryPoint = "lstrlenA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int lstrlenA(sbyte* lpString);
    /// <summary>
    /// All D3DX imports bind to D3DX9_43.dll, so that runtime must be present when any of them is
    /// first called.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXCreateFontA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXCreateFontA(IDirect3DDevice9* pDevice, int Height, uint Width, uint Weight, uint MipLevels, int Italic, uint CharSet, uint OutputPrecision, uint Quality, uint PitchAndFamily, sbyte* pFaceName, ID3DXFont** ppFont);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXCreateTextureFromFileA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXCreateTextureFromFileA(IDirect3DDevice9* pDevice, sbyte* pSrcFile, IDirect3DTexture9** ppTexture);
    /// <summary>
    /// LoadTexture is the wrapper used for this call; see it for the argument values chosen.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXCreateTextureFromFileExA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXCreateTextureFromFileExA(IDirect3DDevice9* pDevice, sbyte* pSrcFile, uint Width, uint Height, uint MipLevels, uint Usage, int Format, int Pool, uint Filter, uint MipFilter, uint ColorKey, _D3DXIMAGE_INFO* pSrcInfo, tagPALETTEENTRY* pPalette, IDirect3DTexture9** ppTexture);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXCreateSprite", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXCreateSprite(IDirect3DDevice9* pDevice, ID3DXSprite** ppSprite);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXLoadMeshFromXA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXLoadMeshFromXA(sbyte* pFilename, uint Options, IDirect3DDevice9* pDevice, ID3DXBuffer** ppAdjacency, ID3DXBuffer** ppMaterials, ID3DXBuffer** ppEffectInstances, uint* pNumMaterials, ID3DXMesh** ppMesh);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXLoadMeshHierarchyFromXA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXLoadMeshHierarchyFromXA(sbyte* Filename, uint MeshOptions, IDirect3DDevice9* pD3DDevice, ID3DXAllocateHierarchy* pAlloc, ID3DXLoadUserData* pUserDataLoader, _D3DXFRAME** ppFrameHeirarchy, ID3DXAnimationController** ppAnimController);
    /// <summary>
    /// Each D3DX matrix builder writes into pOut and returns that same pointer, so calls can be
    /// nested.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixRotationX", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixRotationX(D3DXMATRIX* pOut, float Angle);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixRotationY", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixRotationY(D3DXMATRIX* pOut, float Angle);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixRotationZ", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixRotationZ(D3DXMATRIX* pOut, float Angle);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixRotationYawPitchRoll", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixRotationYawPitchRoll(D3DXMATRIX* pOut, float Yaw, float Pitch, float Roll);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixScaling", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixScaling(D3DXMATRIX* pOut, float sx, float sy, float sz);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixTranslation", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixTranslation(D3DXMATRIX* pOut, float x, float y, float z);
    /// <summary>
    /// Computes pM1 × pM2 in D3DX's row-vector convention, so a point transformed by the result
    /// gets pM1's transform first.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixMultiply", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixMultiply(D3DXMATRIX* pOut, D3DXMATRIX* pM1, D3DXMATRIX* pM2);
    /// <summary>
    /// Builds a left-handed projection; it goes with the LookAtLH view below.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixPerspectiveFovLH", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixPerspectiveFovLH(D3DXMATRIX* pOut, float fovy, float Aspect, float zn, float zf);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXMatrixLookAtLH", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXMATRIX* D3DXMatrixLookAtLH(D3DXMATRIX* pOut, D3DXVECTOR3* pEye, D3DXVECTOR3* pAt, D3DXVECTOR3* pUp);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXCreateBox", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXCreateBox(IDirect3DDevice9* pDevice, float Width, float Height, float Depth, ID3DXMesh** ppMesh, ID3DXBuffer** ppAdjacency);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXVec3Normalize", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXVECTOR3* D3DXVec3Normalize(D3DXVECTOR3* pOut, D3DXVECTOR3* pV);
    /// <summary>
    /// Maps a world-space point through world, view and projection into viewport pixel coordinates,
    /// with z in the viewport's depth range.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXVec3Project", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXVECTOR3* D3DXVec3Project(D3DXVECTOR3* pOut, D3DXVECTOR3* pV, _D3DVIEWPORT9* pViewport, D3DXMATRIX* pProjection, D3DXMATRIX* pView, D3DXMATRIX* pWorld);
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXVec3TransformCoord", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern D3DXVECTOR3* D3DXVec3TransformCoord(D3DXVECTOR3* pOut, D3DXVECTOR3* pV, D3DXMATRIX* pM);
    /// <summary>
    /// Returns null when no frame in the tree below pFrameRoot has that name.
    /// </summary>
    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXFrameFind", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _D3DXFRAME* D3DXFrameFind(_D3DXFRAME* pFrameRoot, sbyte* Name);
    [DllImport("MSVCRT.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memcpy(void* _Dst, void* _Src, uint _Size);
    /// <summary>
    /// InitEnemy and InitXFile use this to zero the first bytes of a block.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* memset(void* _Dst, int _Val, uint _Size);
    /// <summary>
    /// Allocates from the C runtime heap. Blocks from here are released with delete above.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "??2@YAPAXI@Z", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint _Size);
    [DllImport("WINMM.dll", EntryPoint = "mmioAdvance", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioAdvance(HMMIO__* hmmio, _MMIOINFO* pmmioinfo, uint fuAdvance);
    [DllImport("WINMM.dll", EntryPoint = "mmioAscend", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioAscend(HMMIO__* hmmio, _MMCKINFO* pmmcki, uint uFlags);
    [DllImport("WINMM.dll", EntryPoint = "mmioClose", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioClose(HMMIO__* hmmio, uint fuClose);
    /// <summary>
    /// Returns 0 on success; WaveStartDataRead treats any other value as failure.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "mmioDescend", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioDescend(HMMIO__* hmmio, _MMCKINFO* pmmcki, _MMCKINFO* pmmckiParent, uint uFlags);
    [DllImport("WINMM.dll", EntryPoint = "mmioGetInfo", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioGetInfo(HMMIO__* hmmio, _MMIOINFO* pmmioinfo, uint fuInfo);
    /// <summary>
    /// Returns null when the file cannot be opened; WaveOpenFile checks for that.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "mmioOpenA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HMMIO__* mmioOpenA(sbyte* szFilename, _MMIOINFO* pmmioinfo, uint dwOpenFlags);
    [DllImport("WINMM.dll", EntryPoint = "mmioRead", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int mmioRead(HMMIO__* hmmio, sbyte* pch, int cch);
    /// <summary>
    /// Returns -1 on failure, otherwise the new file position.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "mmioSeek", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int mmioSeek(HMMIO__* hmmio, int lOffset, int iOrigin);
    [DllImport("WINMM.dll", EntryPoint = "mmioSetInfo", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint mmioSetInfo(HMMIO__* hmmio, _MMIOINFO* pmmioinfo, uint fuInfo);
    [DllImport("USER32.dll", EntryPoint = "MessageBoxA", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int MessageBoxA(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType);
    [DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);
    [DllImport("USER32.dll", EntryPoint = "PostQuitMessage", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void PostQuitMessage(int nExitCode);
    [DllImport("USER32.dll", EntryPoint = "RegisterClassExA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern ushort RegisterClassExA(tagWNDCLASSEXA* lpwcx);
    /// <summary>
    /// The C runtime generator returns a non-negative value, so the % 5 and % 2 uses here give 0..4
    /// and 0..1.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "rand", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int rand();
    [DllImport("USER32.dll", EntryPoint = "ReleaseDC", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ReleaseDC(HWND__* hWnd, HDC__* hDC);
    /// <summary>
    /// Each timeEndPeriod call must match an earlier timeBeginPeriod call with the same value.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "timeEndPeriod", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint timeEndPeriod(uint uMsecs);
    [DllImport("MSVCRT.dll", EntryPoint = "sqrt", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double sqrt(double _X);
    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint dwMilliseconds);
    /// <summary>
    /// strcat and strcpy do no bounds checking; the destination must be large enough for the whole
    /// result plus its terminator.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "strcat", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strcat(sbyte* _Dest, sbyte* _Source);
    [DllImport("MSVCRT.dll", EntryPoint = "strcpy", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strcpy(sbyte* _Dest, sbyte* _Source);
    [DllImport("GDI32.dll", EntryPoint = "SetBkColor", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint SetBkColor(HDC__* hdc, uint color);
    [DllImport("KERNEL32.dll", EntryPoint = "SetCurrentDirectoryA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetCurrentDirectoryA(sbyte* lpPathName);
    [DllImport("USER32.dll", EntryPoint = "SetForegroundWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetForegroundWindow(HWND__* hWnd);
    [DllImport("USER32.dll", EntryPoint = "SetFocus", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HWND__* SetFocus(HWND__* hWnd);
    [DllImport("USER32.dll", EntryPoint = "SetWindowTextA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWindowTextA(HWND__* hWnd, sbyte* lpString);
    [DllImport("USER32.dll", EntryPoint = "SetWindowPos", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int SetWindowPos(HWND__* hWnd, HWND__* hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    [DllImport("USER32.dll", EntryPoint = "ShowCursor", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ShowCursor(int bShow);
    [DllImport("USER32.dll", EntryPoint = "ShowWindow", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ShowWindow(HWND__* hWnd, int nCmdShow);
    [DllImport("MSVCRT.dll", EntryPoint = "fabs", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern double fabs(double _X);
    [DllImport("MSVCRT.dll", EntryPoint = "fclose", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* _File);
    /// <summary>
    /// Returns null when the file cannot be opened in the requested mode.
    /// </summary>
    [DllImport("MSVCRT.dll", EntryPoint = "fopen", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* _Filename, sbyte* _Mode);
    [DllImport("MSVCRT.dll", EntryPoint = "fread", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fread(void* _DstBuf, uint _ElementSize, uint _Count, _iobuf* _File);
    [DllImport("MSVCRT.dll", EntryPoint = "fwrite", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fwrite(void* _Str, uint _Size, uint _Count, _iobuf* _File);
    [DllImport("MSVCRT.dll", EntryPoint = "?wp@@YAXXZ", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void wp();
    [DllImport("MSVCRT.dll", EntryPoint = "?wq@@YAXXZ", CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void wq();
    [DllImport("USER32.dll", EntryPoint = "FindWindowA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern HWND__* FindWindowA(sbyte* lpClassName, sbyte* lpWindowName);
    /// <summary>
    /// Milliseconds since system start. The value wraps at 2^32, and GetFPS's unsigned subtraction
    /// still gives the right elapsed time across a wrap.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "timeGetTime", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint timeGetTime();
    /// <summary>
    /// Sets the timer resolution for the process. It must be undone by a matching timeEndPeriod.
    /// </summary>
    [DllImport("WINMM.dll", EntryPoint = "timeBeginPeriod", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint timeBeginPeriod(uint uMsecs);
    [DllImport("USER32.dll", EntryPoint = "TranslateMessage", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int TranslateMessage(tagMSG* lpMsg);
    [DllImport("USER32.dll", EntryPoint = "UpdateWindow", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int UpdateWindow(HWND__* hWnd);
    [DllImport("KERNEL32.dll", EntryPoint = "WritePrivateProfileStringA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int WritePrivateProfileStringA(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpString, sbyte* lpFileName);
    /// <summary>
    /// Checks against the system ANSI code page. NameCut relies on it so it never mistakes a trail
    /// byte for a path separator.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "IsDBCSLeadByte", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int IsDBCSLeadByte(byte TestChar);

    /// <summary>
    /// Writes nothing and returns the same pointer, so the matrix keeps whatever the memory already
    /// held. Use D3DXMatrixIdentity when a defined value is needed.
    /// </summary>
    public static D3DXMATRIX* InitMatrix(D3DXMATRIX* matrix)
    {
        return matrix;
    }

    /// <summary>
    /// Copies the raw 16-bit pattern of a half-precision float with no conversion.
    /// </summary>
    public static D3DXFLOAT16* CopyFloat16(D3DXFLOAT16* value, D3DXFLOAT16* source)
    {
        *(ushort*)value = *(ushort*)source;
        return value;
    }

    /// <summary>
    /// Writes x, y and z into the three consecutive floats of the vector and returns it, so the
    /// call can be chained.
    /// </summary>
    public static D3DXVECTOR3* SetVector3(D3DXVECTOR3* vector, float x, float y, float z)
    {
        float* v = (float*)vector;
        v[0] = x;
        v[1] = y;
        v[2] = z;
        return vector;
    }

    /// <summary>
    /// Adds other into vector in place, component by component.
    /// </summary>
    public static D3DXVECTOR3* AddAssignVector3(D3DXVECTOR3* vector, D3DXVECTOR3* other)
    {
        float* v = (float*)vector;
        float* o = (float*)other;
        v[0] += o[0];
        v[1] += o[1];
        v[2] += o[2];
        return vector;
    }

    /// <summary>
    /// Computes the three sums before SetVector3 writes anything, so result may be the same pointer
    /// as vector or other.
    /// </summary>
    public static D3DXVECTOR3* AddVector3(D3DXVECTOR3* vector, D3DXVECTOR3* result, D3DXVECTOR3* other)
    {
        float* v = (float*)vector;
        float* o = (float*)other;
        SetVector3(result, v[0] + o[0], v[1] + o[1], v[2] + o[2]);
        return result;
    }

    /// <summary>
    /// Treats the matrix as 16 row-major floats. Indices 0, 5, 10 and 15 (row × 4 + row) are the
    /// diagonal and get 1; everything else is set to 0.
    /// </summary>
    public static D3DXMATRIX* D3DXMatrixIdentity(D3DXMATRIX* pOut)
    {
        float* m = (float*)pOut;
        for (int i = 0; i < 16; i++)
        {
            m[i] = 0f;
        }
        m[0] = 1f;
        m[5] = 1f;
        m[10] = 1f;
        m[15] = 1f;
        return pOut;
    }

    /// <summary>
    /// Reads the first pointer-sized field of the skin object as a CSkinXFile pointer and passes it
    /// to vx, along with the device and the matrix by value.
    /// </summary>
    public static void DrawSkinObject(CSkinObject* skinObject, IDirect3DDevice9* lpD3DDevice, D3DXMATRIX Matrix)
    {
        vx(*(CSkinXFile**)skinObject, lpD3DDevice, Matrix);
    }

    /// <summary>
    /// Releases two skin objects (8-byte stride from 232) and two skin files (28-byte stride from
    /// 8). It then releases the 11 sounds at 14500, the 5 voices at 14544 and the 9 special sounds
    /// at 14564.
    /// </summary>
    public static void ReleaseChara(CChara* chara)
    {
        // For the layout of the blocks released below, see the summary above.
        byte* p = (byte*)chara;
        // Each pass handles one skin object and one skin file together; for example, i = 1 uses
        // offsets 240 and 36.
        for (int i = 0; i < 2; i++)
        {
            rq((CSkinObject*)(p + 232 + i * 8));
            vy((CSkinXFile*)(p + 8 + i * 28));
        }
        // The slots are 4-byte pointers. The 11 slots from 14500 end at 14544, where the 5 voice
        // slots begin, and those end at 14564, where the 9 special slots begin, so the three
        // ranges form one unbroken run up to 14600.
        for (int i = 0; i < 11; i++)
        {
            wd((CSound*)(p + 14500 + i * 4));
        }
        for (int i = 0; i < 5; i++)
        {
            wd((CSound*)(p + 14544 + i * 4));
        }
        for (int i = 0; i < 9; i++)
        {
            wd((CSound*)(p + 14564 + i * 4));
        }
    }

    /// <summary>
    /// Turns two boxes to the heading held in the int at 14928 and refreshes both with the vector
    /// at 14932. The first box is at 14696; the second is picked from a table starting at 296.
    /// </summary>
    public static void UpdateCharaBoxes(CChara* chara)
    {
        byte* p = (byte*)chara;
        // 0.017453292 is pi/180, so the int at 14928 is in degrees; 90 becomes about 1.5708
        // radians. The matrix at 14708 is 12 bytes into the box at 14696.
        D3DXMatrixRotationY((D3DXMATRIX*)(p + 14708), *(int*)(p + 14928) * 0.017453292f);
        UpdataBox((BBOX*)(p + 14696), *(D3DXVECTOR3*)(p + 14932));
        // Three-level index: 7100 bytes per step of the int at 14496, 1420 per step of the int at
        // offset 0, and 284 per step of the int at 14628. Since 7100 = 5 × 1420 and 1420 = 5 ×
        // 284, entries only stay distinct while the two lower indices are 0..4. For example,
        // indices 1, 2, 3 give 296 + 7100 + 2840 + 852 = 11088.
        byte* box = p + 296 + *(int*)(p + 14496) * 7100 + *(int*)p * 1420 + *(int*)(p + 14628) * 284;
        // The matrix sits 12 bytes into the selected box, the same layout as the first box.
        D3DXMatrixRotationY((D3DXMATRIX*)(box + 12), *(int*)(p + 14928) * 0.017453292f);
        UpdataBox((BBOX*)box, *(D3DXVECTOR3*)(p + 14932));
    }

    /// <summary>
    /// Plays a random voice, takes Dam from the int at 14956 (floored at 0), clears the bytes at
    /// 14620 and 14622 and the int at 14628, and sets the int at 14644 to 8. Because 14628 is also
    /// the lowest index in UpdateCharaBoxes's table, clearing it selects entry 0 at that level.
    /// </summary>
    public static void CharaDamage(CChara* chara, int Dam)
    {
        byte* p = (byte*)chara;
        // rand() is non-negative, so voice is 0..4 and always lands in one of the five slots at
        // 14544.
        int voice = rand() % 5;
        // Every slot of this character is stopped first, so the chosen voice starts with no other
        // sound from the character still playing.
        StopCharaSounds(chara);
        wb((CSound*)(p + 14544 + voice * 4), 0, false);
        *(int*)(p + 14956) -= Dam;
        // Stops the value going below zero: 5 minus a Dam of 8 becomes 0, not -3.
        if (*(int*)(p + 14956) < 0)
        {
            *(int*)(p + 14956) = 0;
        }
        *(sbyte*)(p + 14620) = 0;
        *(int*)(p + 14628) = 0;
        *(sbyte*)(p + 14622) = 0;
        *(int*)(p + 14644) = 8;
    }

    /// <summary>
    /// Passes each of the 25 sound slots to wc, covering the same three ranges that ReleaseChara
    /// passes to wd.
    /// </summary>
    public static void StopCharaSounds(CChara* chara)
    {
        byte* p = (byte*)chara;
        for (int i = 0; i < 11; i++)
        {
            wc((CSound*)(p + 14500 + i * 4));
        }
        for (int i = 0; i < 5; i++)
        {
            wc((CSound*)(p + 14544 + i * 4));
        }
        for (int i = 0; i < 9; i++)
        {
            wc((CSound*)(p + 14564 + i * 4));
        }
    }

    /// <summary>
    /// Stops every sound of the character, then plays the special slot chosen by the static
    /// SpAnimeType. That value must be 0..8 to stay within the nine slots starting at 14564.
    /// </summary>
    public static void PlaySpecialSound(CChara* chara)
    {
        StopCharaSounds(chara);
        wb((CSound*)((byte*)chara + 14564 + SpAnimeType * 4), 0, false);
    }

    /// <summary>
    /// Writes nothing; the vector keeps its previous contents. InitVector2, InitAllocateHierarchy
    /// and the init helpers built on them behave the same way.
    /// </summary>
    public static D3DXVECTOR3* InitVector3(D3DXVECTOR3* vector)
    {
        return vector;
    }

    /// <summary>
    /// The DAMAGE block starts with two 12-byte vectors, at offsets 0 and 12.
    /// </summary>
    public static DAMAGE* InitDamage(DAMAGE* damage)
    {
        InitVector3((D3DXVECTOR3*)damage);
        InitVector3((D3DXVECTOR3*)((byte*)damage + 12));
        return damage;
    }

    public static D3DXVECTOR2* InitVector2(D3DXVECTOR2* vector)
    {
        return vector;
    }

    /// <summary>
    /// Writes x and y into the two consecutive floats and returns the same pointer.
    /// </summary>
    public static D3DXVECTOR2* SetVector2(D3DXVECTOR2* vector, float x, float y)
    {
        float* v = (float*)vector;
        v[0] = x;
        v[1] = y;
        return vector;
    }

    /// <summary>
    /// Covers a 3D vector at offset 0 and a 2D vector at offset 16; bytes 12..15 are not touched.
    /// </summary>
    public static EFVERTEX* InitEfVertex(EFVERTEX* vertex)
    {
        InitVector3((D3DXVECTOR3*)vertex);
        InitVector2((D3DXVECTOR2*)((byte*)vertex + 16));
        return vertex;
    }

    /// <summary>
    /// Computes in double precision through the imported atan2 and narrows the result; the result
    /// is in -pi..pi.
    /// </summary>
    public static float atan2f(float _Y, float _X)
    {
        return (float)atan2((double)_Y, (double)_X);
    }

    /// <summary>
    /// A negative argument gives NaN, as C sqrt does, and that NaN comes back as a float.
    /// </summary>
    public static float sqrtf(float _X)
    {
        return (float)sqrt(_X);
    }

    /// <summary>
    /// C# picks this overload for float arguments and the double import for double arguments.
    /// atan2f casts to double, so its call reaches the import and not this method.
    /// </summary>
    public static float atan2(float _Y, float _X)
    {
        return atan2f(_Y, _X);
    }

    /// <summary>
    /// Stores vector minus other in result. The two differences are computed first, so result may
    /// alias either input.
    /// </summary>
    public static D3DXVECTOR2* SubtractVector2(D3DXVECTOR2* vector, D3DXVECTOR2* result, D3DXVECTOR2* other)
    {
        float* v = (float*)vector;
        float* o = (float*)other;
        SetVector2(result, v[0] - o[0], v[1] - o[1]);
        return result;
    }

    /// <summary>
    /// Same as SubtractVector2 but with three components: result = vector - other, and aliasing is
    /// allowed.
    /// </summary>
    public static D3DXVECTOR3* SubtractVector3(D3DXVECTOR3* vector, D3DXVECTOR3* result, D3DXVECTOR3* other)
    {
        float* v = (float*)vector;
        float* o = (float*)other;
        SetVector3(result, v[0] - o[0], v[1] - o[1], v[2] - o[2]);
        return result;
    }

    /// <summary>
    /// Stores vector times scale in result; a scale of 0 gives the zero vector.
    /// </summary>
    public static D3DXVECTOR3* ScaleVector3(D3DXVECTOR3* vector, D3DXVECTOR3* result, float scale)
    {
        float* v = (float*)vector;
        SetVector3(result, v[0] * scale, v[1] * scale, v[2] * scale);
        return result;
    }

    /// <summary>
    /// Euclidean length; for example, (3, 4) gives 5.
    /// </summary>
    public static float D3DXVec2Length(D3DXVECTOR2* pV)
    {
        float* v = (float*)pV;
        return sqrtf(v[0] * v[0] + v[1] * v[1]);
    }

    /// <summary>
    /// Euclidean length in three dimensions; for example, (2, 3, 6) gives 7.
    /// </summary>
    public static float D3DXVec3Length(D3DXVECTOR3* pV)
    {
        float* v = (float*)pV;
        return sqrtf(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
    }

    public static ID3DXAllocateHierarchy* InitAllocateHierarchy(ID3DXAllocateHierarchy* hierarchy)
    {
        return hierarchy;
    }

    /// <summary>
    /// Runs te on the MY_HIERARCHY object embedded 24 bytes into the skin file.
    /// </summary>
    public static CSkinXFile* InitSkinXFile(CSkinXFile* skinXFile)
    {
        te((MY_HIERARCHY*)((byte*)skinXFile + 24));
        return skinXFile;
    }

    /// <summary>
    /// The four vectors sit 12 bytes apart, at 16, 28, 40 and 52; the first 16 bytes are left
    /// alone.
    /// </summary>
    public static Parameta* InitParameta(Parameta* parameta)
    {
        byte* p = (byte*)parameta;
        InitVector3((D3DXVECTOR3*)(p + 16));
        InitVector3((D3DXVECTOR3*)(p + 28));
        InitVector3((D3DXVECTOR3*)(p + 40));
        InitVector3((D3DXVECTOR3*)(p + 52));
        return parameta;
    }

    /// <summary>
    /// Zeros only the first 20 bytes of the enemy; the rest keeps what the memory held.
    /// </summary>
    public static CEnemy* InitEnemy(CEnemy* enemy)
    {
        memset(enemy, 0, 20u);
        return enemy;
    }

    public static void ReleaseEnemy(CEnemy* enemy)
    {
        ua(enemy);
    }

    /// <summary>
    /// Walks the singly linked list from Head and passes each node to DeleteEnemy with flag 1, so
    /// each node is both released and freed. Both ends are cleared afterwards, so the list ends up
    /// empty.
    /// </summary>
    public static void ClearEnemyList(CList* list, ENEMY** Head, ENEMY** Tail)
    {
        ENEMY* current = *Head;
        while (current != null)
        {
            ENEMY* enemy = current;
            // The next link at offset 672 must be read before the node is deleted, because the
            // node's memory is gone after the call.
            current = *(ENEMY**)((byte*)enemy + 672);
            DeleteEnemy(enemy, 1u);
        }
        *Tail = null;
        *Head = null;
    }

    /// <summary>
    /// Always calls uf; bit 0 of flags decides whether the node's memory is also freed. If it was
    /// freed, the returned pointer must not be dereferenced.
    /// </summary>
    public static void* DeleteEnemy(ENEMY* enemy, uint flags)
    {
        uf(enemy);
        if ((flags & 1u) != 0u)
        {
            delete(enemy);
        }
        return enemy;
    }

    /// <summary>
    /// Passes the stage to uj and then to ul, in that order.
    /// </summary>
    public static void ReleaseStage(CStage* stage)
    {
        uj(stage);
        ul(stage);
    }

    /// <summary>
    /// Same layout as InitEfVertex: a 3D vector at 0 and a 2D vector at 16.
    /// </summary>
    public static TLVERTEX* InitTlVertex(TLVERTEX* vertex)
    {
        InitVector3((D3DXVECTOR3*)vertex);
        InitVector2((D3DXVECTOR2*)((byte*)vertex + 16));
        return vertex;
    }

    /// <summary>
    /// Clamps x and z into 0.7..299.3 and leaves y unchanged. For example, x = -2 becomes 0.7 and z
    /// = 305 becomes 299.3.
    /// </summary>
    public static void ClampToStage(CStage* stage, D3DXVECTOR3* Pos)
    {
        float* p = (float*)Pos;
        if (p[0] < 0.7)
        {
            p[0] = 0.7f;
        }
        if (p[0] > 299.3)
        {
            p[0] = 299.3f;
        }
        if (p[2] < 0.7)
        {
            p[2] = 0.7f;
        }
        if (p[2] > 299.3)
        {
            p[2] = 299.3f;
        }
    }

    /// <summary>
    /// Subtracts other from vector in place, component by component.
    /// </summary>
    public static D3DXVECTOR3* SubtractAssignVector3(D3DXVECTOR3* vector, D3DXVECTOR3* other)
    {
        float* v = (float*)vector;
        float* o = (float*)other;
        v[0] -= o[0];
        v[1] -= o[1];
        v[2] -= o[2];
        return vector;
    }

    /// <summary>
    /// Integer division truncates, so Atk 25 and Def 10 give 12 - 2 + (0 or 1) = 10 or 11. The
    /// result goes negative when Def / 4 exceeds Atk / 2; for example, 2 and 20 give -4 or -3.
    /// </summary>
    public static int DamageCalculation(int Atk, int Def)
    {
        return Atk / 2 - Def / 4 + rand() % 2;
    }

    /// <summary>
    /// Treats the start of the ARK block as a BBOX and passes it to ti.
    /// </summary>
    public static void ReleaseArk(ARK* ark)
    {
        ti((BBOX*)ark);
    }

    /// <summary>
    /// CExpansion and CExpansionEx are both cast to CEfect and passed to uq.
    /// </summary>
    public static void ReleaseExpansion(CExpansion* expansion)
    {
        uq((CEfect*)expansion);
    }

    public static void ReleaseExpansionEx(CExpansionEx* expansion)
    {
        uq((CEfect*)expansion);
    }

    /// <summary>
    /// Updates before rendering, so each frame shows the state this tick produced.
    /// </summary>
    public static void GameMain()
    {
        GameUpdata();
        GameRender();
    }

    /// <summary>
    /// Walks from Head, reading the next link at offset 184 before each node is freed. Nodes are
    /// only passed to delete, with no other release call, and both list ends are cleared at the
    /// end.
    /// </summary>
    public static void ClearEfectList(CList* list, EFECT** Head, EFECT** Tail)
    {
        EFECT* current = *Head;
        while (current != null)
        {
            EFECT* efect = current;
            current = *(EFECT**)((byte*)efect + 184);
            delete(efect);
        }
        *Tail = null;
        *Head = null;
    }

    /// <summary>
    /// Loads the file at fname into a managed-pool texture through the shared lpD3DDevice. Pixels
    /// matching Color become transparent; a Color of 0 turns color keying off.
    /// </summary>
    public static void LoadTexture(IDirect3DTexture9** lpTex, sbyte* fname, int W, int H, uint Color)
    {
        // A size of 0 becomes -1. Cast to uint, that is uint.MaxValue, which D3DX reads as its
        // default: take the size from the file.
        if (W == 0)
        {
            W = -1;
        }
        if (H == 0)
        {
            H = -1;
        }
        // Arguments in order: one mip level, no usage flags, format 0 (taken from the file), pool
        // 1 (managed), filter 1 (no filtering) and uint.MaxValue (default mip filter). The HRESULT
        // is not returned.
        D3DXCreateTextureFromFileExA(lpD3DDevice, fname, (uint)W, (uint)H, 1u, 0u, 0, 1, 1u, uint.MaxValue, Color, null, null, lpTex);
    }

    /// <summary>
    /// Counts calls in kn. On the first call at least 1000 ms after the time stored in km, it
    /// copies the count to kk, resets kn and restarts the window. The value returned is therefore
    /// the count from the last finished window; for example, 60 calls in a window return 60 until
    /// the next window closes.
    /// </summary>
    public static int GetFPS()
    {
        uint now = timeGetTime();
        kl = now;
        kn = (short)(kn + 1);
        // Unsigned subtraction stays correct when timeGetTime wraps.
        if (now - km >= 1000u)
        {
            km = now;
            kk = kn;
            kn = 0;
        }
        return kk;
    }

    /// <summary>
    /// Unlike GameMain, this renders before updating, so each frame shows the state from before
    /// this tick's update. StageCreateMain, StageSelectMain and TitleMain follow the same order.
    /// </summary>
    public static void OptionMain()
    {
        OptionRender();
        OptionUpdata();
    }

    /// <summary>
    /// Zeros only the first 16 bytes of the block.
    /// </summary>
    public static CXFile* InitXFile(CXFile* xFile)
    {
        memset(xFile, 0, 16u);
        return xFile;
    }

    public static void StageCreateMain()
    {
        StageCreateRender();
        StageCreateUpdata();
    }

    /// <summary>
    /// Returns a pointer into the same string, just past the last '\\', '/' or ':'. For example,
    /// "C:\\data\\a.x" gives "a.x", a name with no separator comes back unchanged, and a trailing
    /// separator gives an empty string.
    /// </summary>
    public static sbyte* NameCut(sbyte* fn)
    {
        sbyte* p = fn;
        while (*p != 0)
        {
            // Lead bytes are skipped for the separator test, because in double-byte code pages the
            // trail byte of a character can equal '\\'.
            if (IsDBCSLeadByte((byte)*p) == 0)
            {
                if (*p == '\\' || *p == '/' || *p == ':')
                {
                    fn = p + 1;
                }
            }
            // CharNextA advances one or two bytes, so p never lands on a trail byte.
            p = CharNextA(p);
        }
        return fn;
    }

    public static void StageSelectMain()
    {
        SelectRender();
        SelectUpdata();
    }

    public static void TitleMain()
    {
        TitleRender();
        TitleUpdata();
    }

    /// <summary>
    /// InitFrame and InitMatrix both return without writing, so the frame and its matrix at offset
    /// 80 keep their previous bytes.
    /// </summary>
    public static MYFRAME* InitMyFrame(MYFRAME* frame)
    {
        InitFrame((_D3DXFRAME*)frame);
        InitMatrix((D3DXMATRIX*)((byte*)frame + 80));
        return frame;
    }

    public static _D3DXFRAME* InitFrame(_D3DXFRAME* frame)
    {
        InitMatrix((D3DXMATRIX*)((byte*)frame + 4));
        return frame;
    }

    /// <summary>
    /// Frees the name pointer stored at offset 0 and nulls it, then frees the frame itself. Always
    /// returns 0.
    /// </summary>
    public static int DestroyFrame(MY_HIERARCHY* hierarchy, _D3DXFRAME* frame)
    {
        void** name = (void**)frame;
        if (*name != null)
        {
            delete(*name);
            *name = null;
        }
        if (frame != null)
        {
            delete(frame);
        }
        return 0;
    }

    /// <summary>
    /// Depth-first walk: the mesh container goes to vr first, then the sibling chain is handled,
    /// then the child. The walk stops at the first negative result and returns E_FAIL whatever the
    /// real code was. Recursion depth grows with both sibling-chain length and tree depth.
    /// </summary>
    public static int SetupBoneMatrixPointers(CSkinXFile* skinXFile, CSkinXFile* target, _D3DXFRAME* frame)
    {
        byte* p = (byte*)frame;
        _D3DXMESHCONTAINER* meshContainer = *(_D3DXMESHCONTAINER**)(p + 68);
        _D3DXFRAME* sibling = *(_D3DXFRAME**)(p + 72);
        _D3DXFRAME* child = *(_D3DXFRAME**)(p + 76);
        if (meshContainer != null && vr(skinXFile, target, meshContainer) < 0)
        {
            return E_FAIL;
        }
        if (sibling != null && SetupBoneMatrixPointers(skinXFile, target, sibling) < 0)
        {
            return E_FAIL;
        }
        if (child != null && SetupBoneMatrixPointers(skinXFile, target, child) < 0)
        {
            return E_FAIL;
        }
        return 0;
    }

    /// <summary>
    /// Draws every mesh container in the frame's chain through vu, following the next pointer at
    /// offset 32 of each container. It then recurses into the sibling at 72 and the child at 76, so
    /// siblings are drawn before children.
    /// </summary>
    public static void DrawFrame(CSkinXFile* skinXFile, IDirect3DDevice9* device, _D3DXFRAME* frame)
    {
        MYFRAME* myFrame = (MYFRAME*)frame;
        byte* p = (byte*)myFrame;
        MYMESHCONTAINER* meshContainer = *(MYMESHCONTAINER**)(p + 68);
        while (meshContainer != null)
        {
            vu(skinXFile, device, meshContainer, myFrame);
            meshContainer = *(MYMESHCONTAINER**)((byte*)meshContainer + 32);
        }
        if (*(_D3DXFRAME**)(p + 72) != null)
        {
            DrawFrame(skinXFile, device, *(_D3DXFRAME**)(p + 72));
        }
        if (*(_D3DXFRAME**)(p + 76) != null)
        {
            DrawFrame(skinXFile, device, *(_D3DXFRAME**)(p + 76));
        }
    }

    /// <summary>
    /// Copies nothing and returns the destination pointer unchanged.
    /// </summary>
    public static ID3DXAllocateHierarchy* CopyAllocateHierarchy(ID3DXAllocateHierarchy* hierarchy, ID3DXAllocateHierarchy* source)
    {
        return hierarchy;
    }

    /// <summary>
    /// Opens the file and lets ReadMMIO fill the RIFF chunk info and the format pointer. The handle
    /// is stored through phmmioIn only on full success; on failure *phmmioIn is left as it was.
    /// </summary>
    public static int WaveOpenFile(sbyte* strFileName, HMMIO__** phmmioIn, tWAVEFORMATEX** ppwfxInfo, _MMCKINFO* pckInRIFF)
    {
        HMMIO__* hmmio = mmioOpenA(strFileName, null, MMIO_ALLOCBUF);
        if (hmmio == null)
        {
            return E_FAIL;
        }
        int hr = ReadMMIO(hmmio, pckInRIFF, ppwfxInfo);
        if (hr < 0)
        {
            // The handle is closed here because the caller never receives it when ReadMMIO fails.
            mmioClose(hmmio, 0u);
            return hr;
        }
        *phmmioIn = hmmio;
        return 0;
    }

    /// <summary>
    /// Rewinds to the first subchunk inside the RIFF chunk, then searches within it for the data
    /// chunk. On success pckIn describes that chunk and the file is positioned at its data.
    /// </summary>
    public static int WaveStartDataRead(HMMIO__** phmmioIn, _MMCKINFO* pckIn, _MMCKINFO* pckInRIFF)
    {
        // The int at offset 12 of an MMCKINFO is its data offset. Adding 4 skips the RIFF form
        // type; for example, a data offset of 8 seeks to byte 12, where the first subchunk header
        // usually sits.
        if (mmioSeek(*phmmioIn, *(int*)((byte*)pckInRIFF + 12) + 4, SEEK_SET) == -1)
        {
            return E_FAIL;
        }
        *(int*)pckIn = FOURCC_DATA;
        // Passing the RIFF chunk as parent keeps the search within that chunk's bounds.
        if (mmioDescend(*phmmioIn, pckIn, pckInRIFF, MMIO_FINDCHUNK) != 0u)
        {
            return E_FAIL;
        }
        return 0;
    }

    /// <summary>
    /// The format pointer at offset 0 must start as null so that Release and Open never pass
    /// leftover bytes to delete.
    /// </summary>
    public static CWaveSoundRead* InitWaveSoundRead(CWaveSoundRead* waveRead)
    {
        *(tWAVEFORMATEX**)waveRead = null;
        return waveRead;
    }

    /// <summary>
    /// Closes the WinMM handle first, then frees the format block and nulls the pointer, so a
    /// second release does not free it again.
    /// </summary>
    public static void ReleaseWaveSoundRead(CWaveSoundRead* waveRead)
    {
        CloseWaveSoundRead(waveRead);
        void** format = (void**)waveRead;
        if (*format != null)
        {
            delete(*format);
            *format = null;
        }
    }

    /// <summary>
    /// Offsets used: format pointer at 0, WinMM handle at 4, data chunk info at 8 and RIFF chunk
    /// info at 28 (8 plus the 20-byte MMCKINFO).
    /// </summary>
    public static int OpenWaveSoundRead(CWaveSoundRead* waveRead, sbyte* strFilename)
    {
        byte* p = (byte*)waveRead;
        void** format = (void**)waveRead;
        // WaveOpenFile overwrites the format pointer, so any block from an earlier open is freed
        // first.
        if (*format != null)
        {
            delete(*format);
            *format = null;
        }
        int hr = WaveOpenFile(strFilename, (HMMIO__**)(p + 4), (tWAVEFORMATEX**)waveRead, (_MMCKINFO*)(p + 28));
        if (hr < 0)
        {
            return hr;
        }
        // After a successful open the reader is positioned at the data chunk, ready for
        // ReadWaveSoundRead.
        return ResetWaveSoundRead(waveRead);
    }

    /// <summary>
    /// Can be called again at any time to go back to the start of the data chunk.
    /// </summary>
    public static int ResetWaveSoundRead(CWaveSoundRead* waveRead)
    {
        byte* p = (byte*)waveRead;
        return WaveStartDataRead((HMMIO__**)(p + 4), (_MMCKINFO*)(p + 8), (_MMCKINFO*)(p + 28));
    }

    /// <summary>
    /// Hands the open handle and the data chunk info to WaveReadFile, which reads up to nSizeToRead
    /// bytes into pbData and stores the count through pnSizeRead.
    /// </summary>
    public static int ReadWaveSoundRead(CWaveSoundRead* waveRead, uint nSizeToRead, byte* pbData, uint* pnSizeRead)
    {
        byte* p = (byte*)waveRead;
        return WaveReadFile(*(HMMIO__**)(p + 4), nSizeToRead, pbData, (_MMCKINFO*)(p + 8), pnSizeRead);
    }

    /// <summary>
    /// Returns 0 whatever mmioClose reports.
    /// </summary>
    public static int CloseWaveSoundRead(CWaveSoundRead* waveRead)
    {
        mmioClose(*(HMMIO__**)((byte*)waveRead + 4), 0u);
        return 0;
    }

    /// <summary>
    /// Computes in double through the C runtime and narrows the result.
    /// </summary>
    public static float fabsf(float _X)
    {
        return (float)fabs(_X);
    }

    /// <summary>
    /// Multiplies by the reciprocal instead of dividing three times. For example, (2, 4, 6) with
    /// divisor 2 gives (1, 2, 3); a divisor of 0 gives infinities, or NaN for zero components.
    /// </summary>
    public static D3DXVECTOR3* DivideVector3(D3DXVECTOR3* vector, D3DXVECTOR3* result, float divisor)
    {
        float inverse = 1f / divisor;
        float* v = (float*)vector;
        SetVector3(result, v[0] * inverse, v[1] * inverse, v[2] * inverse);
        return result;
    }

    /// <summary>
    /// Sum of products of the three components; for example, (1, 2, 3) · (4, 5, 6) = 32.
    /// </summary>
    public static float D3DXVec3Dot(D3DXVECTOR3* pV1, D3DXVECTOR3* pV2)
    {
        float* a = (float*)pV1;
        float* b = (float*)pV2;
        return a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
    }

    /// <summary>
    /// Separating-axis test for two oriented boxes along one axis. It returns false when the axis
    /// separates them and true when their projections overlap on it, so a caller must find every
    /// tested axis overlapping before it can report a collision.
    /// </summary>
    public static bool CompareLength(BBOX* BBoxA, BBOX* BBoxB, D3DXVECTOR3* Separate, D3DXVECTOR3* Distance)
    {
        byte* a = (byte*)BBoxA;
        byte* b = (byte*)BBoxB;
        // Length of the center-to-center distance vector's projection onto the axis.
        float length = fabsf(D3DXVec3Dot(Distance, Separate));
        // Each box's three axis vectors sit at 112, 124 and 136 and are scaled by the floats at
        // 148, 152 and 156. The absolute projections are summed to give the box's reach along the
        // axis.
        float projectionA = fabsf(D3DXVec3Dot((D3DXVECTOR3*)(a + 112), Separate) * *(float*)(a + 148))
            + fabsf(D3DXVec3Dot((D3DXVECTOR3*)(a + 124), Separate) * *(float*)(a + 152))
            + fabsf(D3DXVec3Dot((D3DXVECTOR3*)(a + 136), Separate) * *(float*)(a + 156));
        float projectionB = fabsf(D3DXVec3Dot((D3DXVECTOR3*)(b + 112), Separate) * *(float*)(b + 148))
            + fabsf(D3DXVec3Dot((D3DXVECTOR3*)(b + 124), Separate) * *(float*)(b + 152))
            + fabsf(D3DXVec3Dot((D3DXVECTOR3*)(b + 136), Separate) * *(float*)(b + 156));
        // For example, with axis (1, 0, 0), distance (5, 0, 0) and reaches of 2 and 2, 5 > 4 gives
        // false. A distance of exactly 4 counts as touching and gives true.
        if (length > projectionA + projectionB)
        {
            return false;
        }
        return true;
    }
}
