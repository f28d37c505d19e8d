unsafe partial class Module
{
    /// <summary>
    /// Lays the box out in its block: half extents at 148 (a width of 4 gives 2), local centre
    /// offset at 76, rotation at 12 starting as identity, and a mesh of the full size at 160, which
    /// only ti releases.
    /// </summary>
    public static void InitBox(BBOX* box, float width, float height, float depth, float x, float y, float z)
    {
        byte* b = (byte*)box;
        SetVector3((D3DXVECTOR3*)(b + 148), width / 2f, height / 2f, depth / 2f);
        SetVector3((D3DXVECTOR3*)(b + 76), x, y, z);
        D3DXMatrixIdentity((D3DXMATRIX*)(b + 12));
        D3DXCreateBox(lpD3DDevice, width, height, depth, (ID3DXMesh**)(b + 160), null);
    }

    /// <summary>
    /// Axes are the rows of the rotation at 12; the centre is the position plus the turned offset.
    /// </summary>
    public static void UpdataBox(BBOX* box, D3DXVECTOR3 position)
    {
        byte* b = (byte*)box;
        float* m = (float*)(b + 12);
        for (int i = 0; i < 3; i++)
        {
            // Each pass copies the first three floats of one matrix row, so the axes land at 112,
            // 124 and 136; HitBox reads them there.
            SetVector3((D3DXVECTOR3*)(b + 112 + i * 12), m[i * 4], m[i * 4 + 1], m[i * 4 + 2]);
        }
        // The local offset is turned by the rotation, then shifted by the position: with yaw 0, an
        // offset of (0, 5, 4) and position (75, 0, 105), the centre becomes (75, 5, 109).
        D3DXVec3TransformCoord((D3DXVECTOR3*)b, (D3DXVECTOR3*)(b + 76), (D3DXMATRIX*)(b + 12));
        AddAssignVector3((D3DXVECTOR3*)b, &position);
    }

    /// <summary>
    /// Turns a box by yaw degrees and moves it to the position.
    /// </summary>
    public static void PlaceBox(BBOX* box, float yaw, D3DXVECTOR3* position)
    {
        // Degrees become radians here, so 90 becomes about 1.5708. D3DXMatrixRotationY rebuilds
        // the whole matrix, which leaves its translation zero, so UpdataBox only turns the offset.
        D3DXMatrixRotationY((D3DXMATRIX*)((byte*)box + 12), yaw * 0.017453292f);
        UpdataBox(box, *position);
    }

    public static void ti(BBOX* box)
    {
        // The slot is cleared after the release so that it no longer holds the released mesh.
        Release(*(void**)((byte*)box + 160));
        *(void**)((byte*)box + 160) = null;
    }

    /// <summary>
    /// Separating axes: the three face axes of each box. Exact for boxes turned about y only.
    /// </summary>
    public static bool HitBox(BBOX* a, BBOX* b)
    {
        D3DXVECTOR3 distance;
        // This is the gap between the two centres, which CompareLength measures against the boxes
        // along each axis.
        SubtractVector3((D3DXVECTOR3*)b, &distance, (D3DXVECTOR3*)a);
        for (int i = 0; i < 6; i++)
        {
            // Passes 0 to 2 test a's axes and passes 3 to 5 test b's, with i % 3 picking the axis.
            // The first axis that separates the boxes ends the test with false.
            if (!CompareLength(a, b, (D3DXVECTOR3*)((byte*)(i < 3 ? a : b) + 112 + i % 3 * 12), &distance))
            {
                return false;
            }
        }
        return true;
    }

    public static void DrawBox(BBOX* box)
    {
        byte* b = (byte*)box;
        // The copy keeps the rotation, and its translation row (floats 12 to 14) is then set to
        // the box centre, so the mesh is drawn where the collision test places it.
        D3DXMATRIX world = *(D3DXMATRIX*)(b + 12);
        *(D3DXVECTOR3*)((float*)&world + 12) = *(D3DXVECTOR3*)b;
        SetTransform(256u, &world);
        // D3DMATERIAL9 with an emissive red
        float* material = stackalloc float[17];
        // The material is 17 floats, and index 12 is the first channel of the fourth colour, the
        // emissive one.
        material[12] = 1f;
        IDirect3DTexture9* none = null;
        DrawSubsets(*(ID3DXMesh**)(b + 160), (byte*)material, &none, 1u);
    }

    public static void LoadStage(CStage* stage)
    {
        InitXFile((CXFile*)stage);
        fixed (byte* name = "data\\stage.x\0"u8)
        {
            LoadXFile((CXFile*)stage, (sbyte*)name);
        }
        *(void**)((byte*)stage + 16) = Alloc(100u);
    }

    static _iobuf* OpenFile(sbyte* fname, bool write)
    {
        fixed (byte* mode = write ? "wb\0"u8 : "rb\0"u8)
        {
            return fopen(fname, (sbyte*)mode);
        }
    }

    /// <summary>
    /// Reads a 10 x 10 map; a file shorter than that is refused and the map stays as it was.
    /// </summary>
    public static bool LoadMap(CStage* stage, sbyte* fname)
    {
        _iobuf* file = OpenFile(fname, false);
        if (file == null)
        {
            return false;
        }
        // The new map is read in full before ul frees the old one, so a short read leaves the
        // stage's map untouched.
        void* map = @new(100u);
        bool read = fread(map, 1u, 100u, file) == 100u;
        fclose(file);
        if (!read)
        {
            delete(map);
            return false;
        }
        ul(stage);
        *(void**)((byte*)stage + 16) = map;
        return true;
    }

    public static bool SaveMap(CStage* stage, sbyte* fname)
    {
        _iobuf* file = OpenFile(fname, true);
        if (file == null)
        {
            return false;
        }
        // This needs a map that LoadStage or LoadMap has set, and it reports success only when all
        // 100 bytes are written.
        bool written = fwrite(*(void**)((byte*)stage + 16), 1u, 100u, file) == 100u;
        fclose(file);
        return written;
    }

    public static void DrawStage(CStage* stage)
    {
        D3DXMATRIX world;
        SetTransform(256u, D3DXMatrixIdentity(&world));
        DrawXFile((CXFile*)stage);
    }

    public static void uj(CStage* stage)
    {
        ReleaseXFile((CXFile*)stage);
    }

    public static void ul(CStage* stage)
    {
        delete(*(void**)((byte*)stage + 16));
        *(void**)((byte*)stage + 16) = null;
    }

    /// <summary>
    /// Adds a node at the tail of a list whose head and tail pointers stand together, with its
    /// next link at offset next and its prev link right after it.
    /// </summary>
    static void Link(void** head, byte* node, int next)
    {
        // head[0] is the first node and head[1] the last. The new node's prev link gets the old
        // tail, and an empty list makes it the head as well.
        byte* tail = (byte*)head[1];
        *(byte**)(node + next + 4) = tail;
        if (tail != null)
        {
            *(byte**)(tail + next) = node;
        }
        else
        {
            *head = node;
        }
        head[1] = node;
    }

    static void Unlink(void** head, byte* node, int next)
    {
        // The neighbours are joined around the node, and the head or tail moves when the node was
        // at an end. The node's own links stay as they were.
        byte* after = *(byte**)(node + next);
        byte* before = *(byte**)(node + next + 4);
        if (before != null)
        {
            *(byte**)(before + next) = after;
        }
        else
        {
            *head = after;
        }
        if (after != null)
        {
            *(byte**)(after + next + 4) = before;
        }
        else
        {
            head[1] = before;
        }
    }

    public static void LoadEnemy(CEnemy* enemy)
    {
        InitEnemy(enemy);
        InitSkinXFile((CSkinXFile*)((byte*)enemy + 20));
        fixed (byte* name = "data\\enemy.x\0"u8)
        {
            LoadSkinXFile((CSkinXFile*)((byte*)enemy + 20), (sbyte*)name);
        }
    }

    /// <summary>
    /// An enemy at the centre of map cell (x, z): HP 30, Atk 10 + 10 x Level, Def 20.
    /// </summary>
    public static ENEMY* AddEnemy(CEnemy* enemy, int x, int z)
    {
        byte* c = (byte*)enemy;
        byte* e = (byte*)Alloc((uint)sizeof(ENEMY));
        *(CSkinXFile**)e = (CSkinXFile*)(c + 20);
        InitParameta((Parameta*)(e + 8));
        *(int*)(e + 8) = 30;
        *(int*)(e + 12) = 10 + 10 * Level;
        *(int*)(e + 16) = 20;
        // Cells are 30 units wide, and the enemy stands at the middle of its cell: cell (2, 3)
        // gives (75, 0, 105).
        SetVector3((D3DXVECTOR3*)(e + 24), x * 30 + 15, 0f, z * 30 + 15);
        // The first box is the 4 x 10 x 4 body, raised 5. The second is 4 x 6 x 4, set 4 ahead on
        // z, and it turns with the yaw.
        InitBox((BBOX*)(e + 72), 4f, 10f, 4f, 0f, 5f, 0f);
        InitBox((BBOX*)(e + 236), 4f, 6f, 4f, 0f, 5f, 4f);
        PlaceBox((BBOX*)(e + 72), 0f, (D3DXVECTOR3*)(e + 24));
        PlaceBox((BBOX*)(e + 236), 0f, (D3DXVECTOR3*)(e + 24));
        // The count at offset 12 goes up with each link, and RemoveEnemy lowers it.
        Link((void**)(c + 4), e, 672);
        (*(int*)(c + 12))++;
        return (ENEMY*)e;
    }

    public static void PlaceEnemies(CEnemy* enemy, CStage* stage)
    {
        byte* c = (byte*)enemy;
        // The list is emptied and the count reset, so placing enemies twice does not stack them.
        ClearEnemyList((CList*)c, (ENEMY**)(c + 4), (ENEMY**)(c + 8));
        *(int*)(c + 12) = 0;
        sbyte* map = *(sbyte**)((byte*)stage + 16);
        for (int i = 0; i < 100; i++)
        {
            if (map[i] == 1)
            {
                // Cell i lies in column i % 10 and row i / 10, so cell 23 puts an enemy at x 3, z
                // 2. Only cells holding 1 get one.
                AddEnemy(enemy, i % 10, i / 10);
            }
        }
    }

    public static void RemoveEnemy(CEnemy* enemy, ENEMY* node)
    {
        // The node is taken out of the list before it is deleted, so the links around it never
        // point at freed memory.
        Unlink((void**)((byte*)enemy + 4), (byte*)node, 672);
        (*(int*)((byte*)enemy + 12))--;
        DeleteEnemy(node, 1u);
    }

    public static void DrawEnemy(CEnemy* enemy)
    {
        for (byte* e = *(byte**)((byte*)enemy + 4); e != null; e = *(byte**)(e + 672))
        {
            // Each enemy is drawn with its yaw at offset 20 and its position at 24.
            DrawSkinObject((CSkinObject*)e, lpD3DDevice, WorldMatrix(*(float*)(e + 20), (D3DXVECTOR3*)(e + 24)));
        }
    }

    public static D3DXMATRIX WorldMatrix(float yaw, D3DXVECTOR3* position)
    {
        D3DXMATRIX world;
        D3DXMatrixRotationY(&world, yaw * 0.017453292f);
        *(D3DXVECTOR3*)((float*)&world + 12) = *position;
        return world;
    }

    public static void uf(ENEMY* enemy)
    {
        ti((BBOX*)((byte*)enemy + 72));
        ReleaseArk((ARK*)((byte*)enemy + 236));
        rq((CSkinObject*)enemy);
    }

    public static void ua(CEnemy* enemy)
    {
        byte* c = (byte*)enemy;
        ClearEnemyList((CList*)c, (ENEMY**)(c + 4), (ENEMY**)(c + 8));
        *(int*)(c + 12) = 0;
        // The shared model is freed only after the list is cleared, because each enemy points at
        // it.
        vy((CSkinXFile*)(c + 20));
    }

    /// <summary>
    /// CExpansion and CExpansionEx: the CEfect, then the growth a frame (16) and colour (20).
    /// </summary>
    public static void InitEfect(CEfect* efect, float growth, uint colour)
    {
        byte* f = (byte*)efect;
        *(float*)(f + 16) = growth;
        *(uint*)(f + 20) = colour;
        fixed (byte* name = "data\\efect.bmp\0"u8)
        {
            LoadTexture((IDirect3DTexture9**)f, (sbyte*)name, 0, 0, 0u);
        }
    }

    /// <summary>
    /// A flat quad on the ground at the position, 30 frames long.
    /// </summary>
    public static void AddEfect(CEfect* efect, D3DXVECTOR3* position)
    {
        byte* e = (byte*)Alloc((uint)sizeof(EFECT));
        for (int i = 0; i < 4; i++)
        {
            // Each vertex takes 24 bytes: position at 0, colour at 12 and uv at 16. Corner i gets
            // uv (i & 1, i >> 1), so the four are (0,0), (1,0), (0,1) and (1,1).
            SetVector2((D3DXVECTOR2*)((byte*)InitEfVertex((EFVERTEX*)(e + i * 24)) + 16), i & 1, i >> 1);
        }
        *(D3DXVECTOR3*)(e + 96) = *position;
        *(float*)(e + 108) = 1f;
        *(int*)(e + 112) = 30;
        Link((void**)((byte*)efect + 8), e, 184);
        // The vertices are filled at once, so the new effect can be drawn before its first update.
        SetEfVertex((byte*)efect, e);
    }

    static void SetEfVertex(byte* f, byte* e)
    {
        float* centre = (float*)(e + 96);
        float scale = *(float*)(e + 108);
        for (int i = 0; i < 4; i++)
        {
            // Bit 0 picks the x side and bit 1 the z side, which orders the corners (-,-), (+,-),
            // (-,+), (+,+) as a strip. The quad sits 0.1 above the centre height.
            SetVector3((D3DXVECTOR3*)(e + i * 24), centre[0] + ((i & 1) * 2 - 1) * scale, centre[1] + 0.1f, centre[2] + ((i >> 1) * 2 - 1) * scale);
            // alpha fades with the frames left
            *(uint*)(e + i * 24 + 12) = (uint)(*(int*)(e + 112) * 255 / 30) << 24 | *(uint*)(f + 20);
        }
    }

    public static void EfectUpdata(CEfect* efect)
    {
        byte* f = (byte*)efect;
        byte* e = *(byte**)(f + 8);
        while (e != null)
        {
            // next is saved first because the node may be deleted below.
            byte* next = *(byte**)(e + 184);
            // The count is lowered before the test, so a 30-frame effect is deleted on its 30th
            // update. Each surviving update adds the growth, so the scale is 1 + n x growth after
            // n updates.
            if (--*(int*)(e + 112) <= 0)
            {
                Unlink((void**)(f + 8), e, 184);
                delete(e);
            }
            else
            {
                *(float*)(e + 108) += *(float*)(f + 16);
                SetEfVertex(f, e);
            }
            e = next;
        }
    }

    public static void DrawEfect(CEfect* efect)
    {
        byte* f = (byte*)efect;
        D3DXMATRIX world;
        // The vertices already hold world positions, so the world transform is identity.
        SetTransform(256u, D3DXMatrixIdentity(&world));
        // SetTexture; SetTextureStageState ALPHAOP MODULATE; SetFVF XYZ | DIFFUSE | TEX1
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, IDirect3DTexture9*, int>)Vt(lpD3DDevice, 65))(lpD3DDevice, 0u, *(IDirect3DTexture9**)f);
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, uint, uint, int>)Vt(lpD3DDevice, 67))(lpD3DDevice, 0u, 4u, 4u);
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, int>)Vt(lpD3DDevice, 89))(lpD3DDevice, 0x142u);
        // ALPHABLENDENABLE, SRCBLEND SRCALPHA, DESTBLEND INVSRCALPHA, no LIGHTING, no ZWRITEENABLE
        SetRenderState(27u, 1u);
        SetRenderState(19u, 5u);
        SetRenderState(20u, 6u);
        SetRenderState(137u, 0u);
        SetRenderState(14u, 0u);
        for (byte* e = *(byte**)(f + 8); e != null; e = *(byte**)(e + 184))
        {
            // DrawPrimitiveUP, a triangle strip of two
            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, uint, void*, uint, int>)Vt(lpD3DDevice, 83))(lpD3DDevice, 5u, 2u, e, 24u);
        }
        // Blending goes back off and lighting and depth writes come back on. The blend factors
        // stay as set above.
        SetRenderState(27u, 0u);
        SetRenderState(137u, 1u);
        SetRenderState(14u, 1u);
    }

    public static void uq(CEfect* efect)
    {
        byte* f = (byte*)efect;
        // The effect list is cleared before the shared texture at offset 0 is released.
        ClearEfectList((CList*)(f + 4), (EFECT**)(f + 8), (EFECT**)(f + 12));
        Release(*(void**)f);
        *(void**)f = null;
    }
}
