/*
 * Entry point and platform layer. Main creates the window, the Direct3D 9 device and the font
 * through InitGame, then runs a message loop that calls SceneMain about 60 times a second until
 * WM_QUIT, and finally releases everything. Scene chooses which screen's main runs, and the title
 * and option screens here set it. COM methods are called through raw vtable slots via Vt, and keys
 * are polled with GetAsyncKeyState, with KeyOld giving the press edge. The option Level lives in
 * option.ini.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

unsafe partial class Module
{
    public static IDirect3DDevice9* lpD3DDevice;
    public static uint kl, km;
    public static short kn;
    public static int kk;
    public static int SpAnimeType;

    public static HWND__* hWnd;
    public static IDirect3D9* lpD3D;
    public static ID3DXFont* lpFont;
    // 0 title, 1 select, 2 game, 3 option, 4 stage create
    public static int Scene;
    public static int Level = 1;
    public static int TitleCursor;
    /// <summary>
    /// Last polled state of each of the 256 virtual keys, used by KeyDown.
    /// </summary>
    static readonly bool[] KeyOld = new bool[256];

    public static int Main()
    {
        // A negative result means failure; nothing is shown and exit code 1 is returned.
        if (InitGame() < 0)
        {
            return 1;
        }
        ShowWindow(hWnd, 1);
        UpdateWindow(hWnd);
        // 1 ms timer resolution makes Sleep(1) and timeGetTime fine enough for 60 fps pacing; it
        // is undone after the loop.
        timeBeginPeriod(1u);
        tagMSG msg = default;
        uint start = timeGetTime(), frames = 0;
        while (true)
        {
            // The last argument 1 is PM_REMOVE, so each message is taken off the queue.
            if (PeekMessageA(&msg, null, 0u, 0u, 1u) != 0)
            {
                // message at 4; WM_QUIT
                if (*(uint*)((byte*)&msg + 4) == 0x12u)
                {
                    break;
                }
                TranslateMessage(&msg);
                DispatchMessageA(&msg);
            }
            // 60 frames a second: frame n starts at n * 50 / 3 ms
            else if ((timeGetTime() - start) * 3u >= frames * 50u)
            {
                // Frame 3 is due at 50 ms, because (50) * 3 >= 3 * 50. If the loop falls behind,
                // frames run back to back without sleeping until the count catches up.
                frames++;
                SceneMain();
            }
            else
            {
                // Nothing is due, so the loop yields 1 ms instead of spinning.
                Sleep(1u);
            }
        }
        timeEndPeriod(1u);
        ReleaseGame();
        return 0;
    }

    /// <summary>
    /// Level, the window, the device and font, DirectSound and the game's resources.
    /// </summary>
    public static int InitGame()
    {
        Level = ReadLevel();
        // Any failure is returned as E_FAIL, so the device's own error code is not passed on.
        if (InitWindow() == null || InitDirect3D() < 0)
        {
            return E_FAIL;
        }
        // The sound setup result is not checked; the game starts either way.
        InitDirectSound();
        LoadGame();
        return 0;
    }

    /// <summary>
    /// A Scene value outside 0 to 4 runs nothing that frame.
    /// </summary>
    public static void SceneMain()
    {
        switch (Scene)
        {
            case 0: TitleMain(); break;
            case 1: StageSelectMain(); break;
            case 2: GameMain(); break;
            case 3: OptionMain(); break;
            case 4: StageCreateMain(); break;
        }
    }

    /// <summary>
    /// Marked stdcall and unmanaged-callable so its address can be stored in the window class for
    /// Windows to call.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    static int WndProc(HWND__* hWnd, uint uMsg, uint wParam, int lParam)
    {
        // WM_DESTROY
        if (uMsg == 2u)
        {
            PostQuitMessage(0);
            return 0;
        }
        return DefWindowProcA(hWnd, uMsg, wParam, lParam);
    }

    public static HWND__* InitWindow()
    {
        tagWNDCLASSEXA wc = default;
        byte* w = (byte*)&wc;
        *(int*)w = sizeof(tagWNDCLASSEXA);
        *(delegate* unmanaged[Stdcall]<HWND__*, uint, uint, int, int>*)(w + 8) = &WndProc;
        // hCursor IDC_ARROW, hbrBackground BLACK_BRUSH
        *(HICON__**)(w + 28) = LoadCursorA(null, (sbyte*)32512);
        *(void**)(w + 32) = GetStockObject(4);
        // WS_OVERLAPPEDWINDOW around a 640 x 480 client area
        int* rc = stackalloc int[4] { 0, 0, 640, 480 };
        // Grows the rect to include borders and caption, so the outer size is rc[2] - rc[0] by
        // rc[3] - rc[1].
        AdjustWindowRect((tagRECT*)rc, 0x00CF0000u, 0);
        fixed (byte* name = "GAME\0"u8)
        {
            *(sbyte**)(w + 40) = (sbyte*)name;
            RegisterClassExA(&wc);
            hWnd = CreateWindowExA(0u, (sbyte*)name, (sbyte*)name, 0x00CF0000u, 0, 0, rc[2] - rc[0], rc[3] - rc[1], null, null, null, null);
        }
        return hWnd;
    }

    public static int InitDirect3D()
    {
        lpD3D = Direct3DCreate9(32u);
        if (lpD3D == null)
        {
            return E_FAIL;
        }
        // D3DPRESENT_PARAMETERS: discard, the window, windowed, D16 depth buffer, no vsync
        int* pp = stackalloc int[14];
        pp[6] = 1;
        pp[7] = (int)hWnd;
        pp[8] = 1;
        pp[9] = 1;
        pp[10] = 80;
        pp[13] = unchecked((int)0x80000000);
        IDirect3DDevice9* device;
        // IDirect3D9::CreateDevice, HAL, software vertex processing
        int hr = ((delegate* unmanaged[Stdcall]<IDirect3D9*, uint, int, HWND__*, uint, int*, IDirect3DDevice9**, int>)Vt(lpD3D, 16))(lpD3D, 0u, 1, hWnd, 0x20u, pp, &device);
        if (hr < 0)
        {
            return hr;
        }
        lpD3DDevice = device;
        // D3DRS_CULLMODE, D3DCULL_NONE
        SetRenderState(22u, 1u);
        fixed (byte* face = "Courier New\0"u8)
        {
            fixed (ID3DXFont** font = &lpFont)
            {
                // A 20-pixel font at weight 400; its HRESULT becomes InitDirect3D's result.
                return D3DXCreateFontA(lpD3DDevice, 20, 0u, 400u, 1u, 0, 1u, 0u, 0u, 0x31u, (sbyte*)face, font);
            }
        }
    }

    /// <summary>
    /// Game resources are released before the device they were created on, and each interface
    /// pointer is nulled so a second call releases nothing.
    /// </summary>
    public static void ReleaseGame()
    {
        ReleaseChara(Chara);
        ReleaseEnemy(Enemy);
        ReleaseStage(Stage);
        ReleaseExpansion(Expansion);
        ReleaseExpansionEx(ExpansionEx);
        Release(lpFont);
        Release(lpDS);
        Release(lpD3DDevice);
        Release(lpD3D);
        lpFont = null;
        lpDS = null;
        lpD3DDevice = null;
        lpD3D = null;
    }

    public static void* Vt(void* com, int slot)
    {
        // A COM object's first field points to its vtable, and slot n is the nth method; slot 2 is
        // IUnknown Release.
        return (*(void***)com)[slot];
    }

    public static void Release(void* com)
    {
        if (com != null)
        {
            ((delegate* unmanaged[Stdcall]<void*, uint>)Vt(com, 2))(com);
        }
    }

    public static void SetRenderState(uint state, uint value)
    {
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, uint, int>)Vt(lpD3DDevice, 57))(lpD3DDevice, state, value);
    }

    public static void* Alloc(uint size)
    {
        // Zero-filled, so every block from here starts with null pointers and zero counts, which
        // code such as the enemy list walk relies on.
        void* p = @new(size);
        memset(p, 0, size);
        return p;
    }

    public static bool KeyHold(int vKey)
    {
        // The high bit of GetAsyncKeyState means the key is down now.
        return (GetAsyncKeyState(vKey) & 0x8000) != 0;
    }

    /// <summary>
    /// True only in the frame the key goes down.
    /// </summary>
    public static bool KeyDown(int vKey)
    {
        bool now = KeyHold(vKey);
        bool down = now && !KeyOld[vKey];
        // State is updated on every call, so a second call for the same key in one frame returns
        // false; poll each key once per frame.
        KeyOld[vKey] = now;
        return down;
    }

    public static void BeginRender()
    {
        // Clear target and depth buffer, BeginScene
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, void*, uint, uint, float, uint, int>)Vt(lpD3DDevice, 43))(lpD3DDevice, 0u, null, 3u, 0xFF000000u, 1f, 0u);
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, int>)Vt(lpD3DDevice, 41))(lpD3DDevice);
    }

    public static void EndRender()
    {
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, int>)Vt(lpD3DDevice, 42))(lpD3DDevice);
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, void*, void*, void*, void*, int>)Vt(lpD3DDevice, 17))(lpD3DDevice, null, null, null, null);
    }

    public static void DrawText(int x, int y, string text, uint color = 0xFFFFFFFFu)
    {
        // The rect runs from (x, y) to the screen's corner.
        int* rc = stackalloc int[4] { x, y, 640, 480 };
        fixed (byte* s = Encoding.ASCII.GetBytes(text + "\0"))
        {
            // ID3DXFont::DrawTextA, DT_NOCLIP
            ((delegate* unmanaged[Stdcall]<ID3DXFont*, ID3DXSprite*, sbyte*, int, int*, uint, uint, int>)Vt(lpFont, 14))(lpFont, null, (sbyte*)s, -1, rc, 0x100u, color);
        }
    }

    public static int ReadLevel()
    {
        fixed (byte* app = "OPTION\0"u8, key = "Level\0"u8, file = ".\\option.ini\0"u8)
        {
            // Returns 1 when the file or key is missing.
            return (int)GetPrivateProfileIntA((sbyte*)app, (sbyte*)key, 1, (sbyte*)file);
        }
    }

    public static void SaveLevel()
    {
        fixed (byte* app = "OPTION\0"u8, key = "Level\0"u8, file = ".\\option.ini\0"u8, value = Encoding.ASCII.GetBytes(Level + "\0"))
        {
            WritePrivateProfileStringA((sbyte*)app, (sbyte*)key, (sbyte*)value, (sbyte*)file);
        }
    }

    public static void TitleRender()
    {
        BeginRender();
        string[] menu = { "GAME START", "OPTION", "STAGE CREATE" };
        for (int i = 0; i < 3; i++)
        {
            DrawText(220, 200 + i * 40, (i == TitleCursor ? "> " : "  ") + menu[i]);
        }
        EndRender();
    }

    public static void TitleUpdata()
    {
        if (KeyDown(0x26))
        {
            // Adding 2 mod 3 moves up with wrap, so 0 goes to 2.
            TitleCursor = (TitleCursor + 2) % 3;
        }
        if (KeyDown(0x28))
        {
            TitleCursor = (TitleCursor + 1) % 3;
        }
        // GAME START goes to select (1), OPTION to 3, STAGE CREATE to 4
        if (KeyDown(0x0D))
        {
            // Cursor 1 maps to scene 3 and cursor 2 maps to scene 4.
            Scene = TitleCursor == 0 ? 1 : TitleCursor + 2;
        }
        if (KeyDown(0x1B))
        {
            // The posted quit reaches Main's loop as WM_QUIT and ends it.
            PostQuitMessage(0);
        }
    }

    public static void OptionRender()
    {
        BeginRender();
        DrawText(220, 160, "OPTION");
        DrawText(220, 220, "Level  < " + Level + " >");
        DrawText(140, 320, "Enter: save   Esc: back");
        EndRender();
    }

    public static void OptionUpdata()
    {
        if (KeyDown(0x25) && Level > 1)
        {
            Level--;
        }
        if (KeyDown(0x27) && Level < 3)
        {
            Level++;
        }
        if (KeyDown(0x0D))
        {
            SaveLevel();
            Scene = 0;
        }
        if (KeyDown(0x1B))
        {
            // Escape discards the change by rereading the saved value.
            Level = ReadLevel();
            Scene = 0;
        }
    }
}
