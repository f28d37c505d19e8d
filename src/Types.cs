/*
 * Declares each SDK structure, handle, COM interface and game object with only a byte size and no
 * fields. sizeof, Alloc and stackalloc can then reserve the right room for them, while the code
 * reaches every member through pointer casts at fixed offsets. Handles and interfaces are 4 bytes,
 * the width of one pointer, so the code only holds and passes their addresses. A size here must
 * match every offset read through that type, or reads run into the next object.
 */
using System.Runtime.InteropServices;

// Opaque SDK types at their 32-bit sizes.
[StructLayout(LayoutKind.Sequential, Size = 64)] struct D3DXMATRIX { }
[StructLayout(LayoutKind.Sequential, Size = 12)] struct D3DXVECTOR3 { }
[StructLayout(LayoutKind.Sequential, Size = 8)] struct D3DXVECTOR2 { }
[StructLayout(LayoutKind.Sequential, Size = 2)] struct D3DXFLOAT16 { }
[StructLayout(LayoutKind.Sequential, Size = 28)] struct tagMSG { }
[StructLayout(LayoutKind.Sequential, Size = 16)] struct tagRECT { }
[StructLayout(LayoutKind.Sequential, Size = 48)] struct tagWNDCLASSEXA { }
[StructLayout(LayoutKind.Sequential, Size = 76)] struct tagOFNA { }
[StructLayout(LayoutKind.Sequential, Size = 16)] struct _GUID { }
/// <summary>
/// Twenty bytes are five 4-byte fields, so casts at offsets 0, 4 and 8 read the first three.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)] struct _MMCKINFO { }
[StructLayout(LayoutKind.Sequential, Size = 72)] struct _MMIOINFO { }
/// <summary>
/// Eighteen bytes are the 16 that ReadMMIO reads from the fmt chunk plus the 2-byte cbSize that the
/// read does not touch.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 18)] struct tWAVEFORMATEX { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct _D3DVIEWPORT9 { }
[StructLayout(LayoutKind.Sequential, Size = 80)] struct _D3DXFRAME { }
[StructLayout(LayoutKind.Sequential, Size = 36)] struct _D3DXMESHCONTAINER { }
[StructLayout(LayoutKind.Sequential, Size = 28)] struct _D3DXIMAGE_INFO { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct tagPALETTEENTRY { }
[StructLayout(LayoutKind.Sequential, Size = 32)] struct _iobuf { }

// Handles and COM interfaces.
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HWND__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HDC__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HICON__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HINSTANCE__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HMENU__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct HMMIO__ { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IUnknown { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IDirect3D9 { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IDirect3DDevice9 { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IDirect3DTexture9 { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXFont { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXSprite { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXMesh { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXSkinInfo { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXAnimationController { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXLoadUserData { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct ID3DXAllocateHierarchy { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IDirectSound8 { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct IDirectSoundBuffer { }

// The game's own types at their 32-bit sizes; the code's comments give their offsets.
[StructLayout(LayoutKind.Sequential, Size = 14960)] struct CChara { }
[StructLayout(LayoutKind.Sequential, Size = 164)] struct BBOX { }
[StructLayout(LayoutKind.Sequential, Size = 284)] struct ARK { }
/// <summary>
/// Offset 0 holds the root frame and offset 4 a second pointer; vy sets both to null.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] struct CSkinXFile { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct MY_HIERARCHY { }
/// <summary>
/// Extends the 80-byte frame with one 64-byte matrix at offset 80 (80 + 64 = 144), which the skin's
/// bone matrix table points into.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 144)] struct MYFRAME { }
/// <summary>
/// The 16 bytes past the 36-byte container hold, at 44, the array of bone matrix pointers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 52)] struct MYMESHCONTAINER { }
[StructLayout(LayoutKind.Sequential, Size = 8)] struct CSkinObject { }
/// <summary>
/// Holds the mesh at 0, the material array at 4 and the material count at 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] struct CXFile { }
/// <summary>
/// The 100-byte map that LoadMap and the editor fill is reached through the pointer at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)] struct CStage { }
/// <summary>
/// Holds the list head at 4, a second list pointer at 8 and the enemy count at 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)] struct CEnemy { }
/// <summary>
/// Each enemy links to the next through the pointer at 672, which is null at the end of the list.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 680)] struct ENEMY { }
[StructLayout(LayoutKind.Sequential, Size = 64)] struct Parameta { }
[StructLayout(LayoutKind.Sequential, Size = 4)] struct CList { }
[StructLayout(LayoutKind.Sequential, Size = 16)] struct CEfect { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct CExpansion { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct CExpansionEx { }
[StructLayout(LayoutKind.Sequential, Size = 192)] struct EFECT { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct EFVERTEX { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct TLVERTEX { }
/// <summary>
/// Holds nothing but the buffer pointer that LoadSound, wb, wc and wd read through a cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] struct CSound { }
/// <summary>
/// Offset 0 holds the format pointer and offset 8 the data chunk's MMCKINFO, so the chunk's
/// remaining size is at 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)] struct CWaveSoundRead { }
[StructLayout(LayoutKind.Sequential, Size = 24)] struct DAMAGE { }
