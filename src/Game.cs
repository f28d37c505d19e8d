/*
 * Game logic over heap blocks reached by raw byte offsets. LoadGame allocates the chara, the enemy
 * list, the stage and two effect pools. StartGame loads a stage file and resets them, then
 * GameUpdata and GameRender run while Scene is 2. Each frame the chara reads input and advances
 * its attack, enemies chase it and strike, and the effects update; the chara's position at 14932
 * and HP at 14956 are read by all of these. Enemies form a singly linked list that starts at
 * offset 4 of Enemy and links through offset 672 of each node.
 */
using System;
using System.Text;

unsafe partial class Module
{
    /// <summary>
    /// Chara defence passed to DamageCalculation when an enemy's strike lands.
    /// </summary>
    const int CharaDef = 10;
    public static CChara* Chara;
    public static CEnemy* Enemy;
    public static CStage* Stage;
    public static CExpansion* Expansion;
    public static CExpansionEx* ExpansionEx;
    /// <summary>
    /// Stage number on the select screen; SelectUpdata keeps it between 1 and 3.
    /// </summary>
    public static int SelectStage = 1;

    public static void LoadGame()
    {
        Chara = (CChara*)Alloc((uint)sizeof(CChara));
        LoadChara(Chara);
        Enemy = (CEnemy*)Alloc((uint)sizeof(CEnemy));
        LoadEnemy(Enemy);
        Stage = (CStage*)Alloc((uint)sizeof(CStage));
        LoadStage(Stage);
        Expansion = (CExpansion*)Alloc((uint)sizeof(CExpansion));
        // The two effect pools differ in their first value and colour; Expansion is spawned on
        // enemy hits and ExpansionEx on specials.
        InitEfect((CEfect*)Expansion, 0.3f, 0xFFFF80u);
        ExpansionEx = (CExpansionEx*)Alloc((uint)sizeof(CExpansionEx));
        InitEfect((CEfect*)ExpansionEx, 1f, 0x80C0FFu);
        GetCurrentDirectoryA(260u, StartDir);
    }

    /// <summary>
    /// Both models, the 25 sound slots, the body box and the 50 ARKs (the special's hit harder).
    /// </summary>
    public static void LoadChara(CChara* chara)
    {
        byte* p = (byte*)chara;
        for (int i = 0; i < 2; i++)
        {
            // Each model is built inline at 8 + i * 28, and its pointer is stored at 232 + i * 8
            // so DrawChara can index it by the model number at 14496.
            CSkinXFile* model = InitSkinXFile((CSkinXFile*)(p + 8 + i * 28));
            fixed (byte* name = Encoding.ASCII.GetBytes("data\\chara" + i + ".x\0"))
            {
                LoadSkinXFile(model, (sbyte*)name);
            }
            *(CSkinXFile**)(p + 232 + i * 8) = model;
        }
        fixed (byte* name = "data\\se.wav\0"u8)
        {
            for (int i = 0; i < 25; i++)
            {
                // All 25 slots load the same wav; slot 0 at 14500 is played on an attack start and
                // slot 1 at 14504 on a hit.
                LoadSound((CSound*)(p + 14500 + i * 4), (sbyte*)name);
            }
        }
        // Body box that EnemyUpdata tests enemy strikes against.
        InitBox((BBOX*)(p + 14696), 4f, 10f, 4f, 0f, 5f, 0f);
        for (int i = 0; i < 50; i++)
        {
            // Boxes are 284 bytes apart, and index i equals model * 25 + motion * 5 + step, so i /
            // 5 % 5 is the motion. Motion 3, the special, gets power 60 at box offset 164. For
            // example, i = 42 gives 8 % 5 = 3, which yields 60.
            InitBox((BBOX*)(p + 296 + i * 284), 6f, 6f, 6f, 0f, 5f, 5f);
            *(int*)(p + 296 + i * 284 + 164) = i / 5 % 5 == 3 ? 60 : 30;
        }
        ResetChara(chara);
    }

    public static void ResetChara(CChara* chara)
    {
        byte* p = (byte*)chara;
        *(int*)p = 0;
        *(sbyte*)(p + 14620) = 0;
        *(sbyte*)(p + 14622) = 0;
        *(int*)(p + 14628) = 0;
        *(int*)(p + 14632) = 0;
        *(int*)(p + 14644) = 0;
        *(int*)(p + 14928) = 0;
        // Start position (150, 0, 150) with 100 HP at 14956.
        SetVector3((D3DXVECTOR3*)(p + 14932), 150f, 0f, 150f);
        *(int*)(p + 14956) = 100;
        // Places the boxes at the reset position so no stale box is tested.
        UpdateCharaBoxes(chara);
    }

    static BBOX* CharaArk(CChara* chara)
    {
        byte* p = (byte*)chara;
        // Picks box model * 25 + motion * 5 + step using the byte strides 7100, 1420 and 284.
        // Model 1, motion 2, step 4 gives box 39.
        return (BBOX*)(p + 296 + *(int*)(p + 14496) * 7100 + *(int*)p * 1420 + *(int*)(p + 14628) * 284);
    }

    static void ClearHits()
    {
        // Clears each enemy's already-hit flag at 524 so a new attack can hit every enemy once.
        for (byte* e = *(byte**)((byte*)Enemy + 4); e != null; e = *(byte**)(e + 672))
        {
            *(sbyte*)(e + 524) = 0;
        }
    }

    /// <summary>
    /// One frame of the chara: input unless damaged or attacking, then the boxes and the hits of
    /// a live attack.
    /// </summary>
    public static void CharaUpdata(CChara* chara)
    {
        byte* p = (byte*)chara;
        int* motion = (int*)p, step = (int*)(p + 14628), count = (int*)(p + 14632), damage = (int*)(p + 14644), yaw = (int*)(p + 14928);
        sbyte* attacking = (sbyte*)(p + 14620), special = (sbyte*)(p + 14622);
        bool attack = KeyDown(0x5A), sp = KeyDown(0x58);
        // A damaged chara shows motion 4 while frames remain and returns to 0 on the last one,
        // ignoring input until then.
        if (*damage > 0)
        {
            *motion = --*damage > 0 ? 4 : 0;
        }
        else if (*attacking != 0 || *special != 0)
        {
            // steps 0..4, 6 frames each
            if (++*count >= 6)
            {
                *count = 0;
                // Five steps of 6 frames give a 30-frame attack; past step 4 both attack flags and
                // the motion reset.
                if (++*step > 4)
                {
                    *step = 0;
                    *attacking = 0;
                    *special = 0;
                    *motion = 0;
                }
            }
        }
        else
        {
            *yaw += (KeyHold(0x27) ? 4 : 0) - (KeyHold(0x25) ? 4 : 0);
            // Forward wins when up and down are both held.
            float move = KeyHold(0x26) ? 1f : KeyHold(0x28) ? -1f : 0f;
            D3DXVECTOR3 forward;
            // Yaw is in whole degrees, turned 4 per frame; yaw 0 moves along +z and yaw 90 along
            // +x, one unit per frame.
            SetVector3(&forward, MathF.Sin(*yaw * 0.017453292f) * move, 0f, MathF.Cos(*yaw * 0.017453292f) * move);
            AddAssignVector3((D3DXVECTOR3*)(p + 14932), &forward);
            *motion = move != 0f ? 1 : 0;
            if (attack)
            {
                *attacking = 1;
                *motion = 2;
                wb((CSound*)(p + 14500), 0, false);
                // Clearing before the first hit check lets enemies struck by the previous attack
                // be hit again.
                ClearHits();
            }
            else if (sp)
            {
                *special = 1;
                *motion = 3;
                // Cycles 0 through 8, one step per special.
                SpAnimeType = (SpAnimeType + 1) % 9;
                PlaySpecialSound(chara);
                AddEfect((CEfect*)ExpansionEx, (D3DXVECTOR3*)(p + 14932));
                ClearHits();
            }
        }
        // Runs every frame, including damage and attack frames, so the chara never ends a frame
        // outside the stage's bounds as ClampToStage sets them.
        ClampToStage(Stage, (D3DXVECTOR3*)(p + 14932));
        UpdateCharaBoxes(chara);
        // Hits are tested after the boxes move, so the ARK matches this frame's position.
        if (*attacking != 0 || *special != 0)
        {
            CharaHit(chara);
        }
    }

    /// <summary>
    /// The live ARK hits each enemy once per attack; an enemy at 0 HP is removed.
    /// </summary>
    static void CharaHit(CChara* chara)
    {
        BBOX* ark = CharaArk(chara);
        byte* e = *(byte**)((byte*)Enemy + 4);
        while (e != null)
        {
            // The link is read before any removal, so the walk never reads a removed node.
            byte* next = *(byte**)(e + 672);
            // The flag at 524 limits each enemy to one hit per attack.
            if (*(sbyte*)(e + 524) == 0 && HitBox(ark, (BBOX*)(e + 72)))
            {
                *(sbyte*)(e + 524) = 1;
                *(int*)(e + 8) -= DamageCalculation(*(int*)((byte*)ark + 164), *(int*)(e + 16));
                wb((CSound*)((byte*)chara + 14504), 0, false);
                AddEfect((CEfect*)Expansion, (D3DXVECTOR3*)(e + 24));
                if (*(int*)(e + 8) <= 0)
                {
                    RemoveEnemy(Enemy, (ENEMY*)e);
                }
            }
            e = next;
        }
    }

    /// <summary>
    /// Each enemy turns to the chara, walks while further than 3 units, and attacks every 60
    /// frames.
    /// </summary>
    public static void EnemyUpdata(CEnemy* enemy, CChara* chara)
    {
        byte* p = (byte*)chara;
        float* target = (float*)(p + 14932);
        for (byte* e = *(byte**)((byte*)enemy + 4); e != null; e = *(byte**)(e + 672))
        {
            float* position = (float*)(e + 24);
            float dx = target[0] - position[0], dz = target[2] - position[2];
            // atan2f(dx, dz) uses the same sin-for-x, cos-for-z convention as the chara; it is
            // stored in degrees at 20 for PlaceBox.
            float yaw = atan2f(dx, dz);
            *(float*)(e + 20) = yaw * 57.29578f;
            // Enemies stop 3 units away and otherwise step 0.3 units per frame along the velocity
            // stored at 36.
            if (sqrtf(dx * dx + dz * dz) > 3f)
            {
                SetVector3((D3DXVECTOR3*)(e + 36), MathF.Sin(yaw) * 0.3f, 0f, MathF.Cos(yaw) * 0.3f);
                AddAssignVector3((D3DXVECTOR3*)position, (D3DXVECTOR3*)(e + 36));
                ClampToStage(Stage, (D3DXVECTOR3*)position);
            }
            PlaceBox((BBOX*)(e + 72), *(float*)(e + 20), (D3DXVECTOR3*)position);
            PlaceBox((BBOX*)(e + 236), *(float*)(e + 20), (D3DXVECTOR3*)position);
            // The counter at 520 fires once every 60 frames, about once a second at the main
            // loop's rate. It hits only when the chara is not already in damage and the strike box
            // at 236 overlaps the body box.
            if (++*(int*)(e + 520) >= 60)
            {
                *(int*)(e + 520) = 0;
                if (*(int*)(p + 14644) == 0 && HitBox((BBOX*)(e + 236), (BBOX*)(p + 14696)))
                {
                    CharaDamage(chara, DamageCalculation(*(int*)(e + 12), CharaDef));
                }
            }
        }
    }

    public static void DrawChara(CChara* chara)
    {
        byte* p = (byte*)chara;
        DrawSkinObject((CSkinObject*)(p + 232 + *(int*)(p + 14496) * 8), lpD3DDevice, WorldMatrix(*(int*)(p + 14928), (D3DXVECTOR3*)(p + 14932)));
        if (*(sbyte*)(p + 14620) != 0 || *(sbyte*)(p + 14622) != 0)
        {
            DrawBox(CharaArk(chara));
        }
    }

    static byte[] StageFile(int n)
    {
        // A NUL-terminated relative path; n = 2 gives data\stage2.dat.
        return Encoding.ASCII.GetBytes("data\\stage" + n + ".dat\0");
    }

    public static bool StageExists(int n)
    {
        fixed (byte* name = StageFile(n))
        {
            // 0xFFFFFFFF is INVALID_FILE_ATTRIBUTES, returned when the path cannot be found.
            return GetFileAttributesA((sbyte*)name) != 0xFFFFFFFFu;
        }
    }

    public static bool StartGame(int n)
    {
        fixed (byte* name = StageFile(n))
        {
            // On a failed load nothing is reset and Scene stays unchanged.
            if (!LoadMap(Stage, (sbyte*)name))
            {
                return false;
            }
        }
        PlaceEnemies(Enemy, Stage);
        ResetChara(Chara);
        foreach (byte* f in new[] { (byte*)Expansion, (byte*)ExpansionEx })
        {
            // Empties both effect lists so effects from an earlier play do not carry over.
            ClearEfectList((CList*)(f + 4), (EFECT**)(f + 8), (EFECT**)(f + 12));
        }
        Scene = 2;
        return true;
    }

    public static void SelectRender()
    {
        BeginRender();
        DrawText(200, 160, "STAGE  < " + SelectStage + " >" + (StageExists(SelectStage) ? "" : "  NO DATA"));
        DrawText(200, 220, "CHARA  < " + *(int*)((byte*)Chara + 14496) + " >");
        DrawText(140, 320, "Enter: start   Esc: back");
        EndRender();
    }

    public static void SelectUpdata()
    {
        if (KeyDown(0x25) && SelectStage > 1)
        {
            SelectStage--;
        }
        if (KeyDown(0x27) && SelectStage < 3)
        {
            SelectStage++;
        }
        // A non-short-circuit | makes both KeyDown calls run, keeping KeyOld current for both keys
        // every frame.
        if (KeyDown(0x26) | KeyDown(0x28))
        {
            *(int*)((byte*)Chara + 14496) ^= 1;
        }
        // StartGame's result is ignored; if the load fails the select screen simply stays.
        if (KeyDown(0x0D) && StageExists(SelectStage))
        {
            StartGame(SelectStage);
        }
        if (KeyDown(0x1B))
        {
            Scene = 0;
        }
    }

    public static void GameUpdata()
    {
        bool enter = KeyDown(0x0D);
        // Offset 12 of Enemy is the live enemy count. At 0 enemies (clear) or 0 HP (game over),
        // updates freeze and only Enter or Escape act.
        if (*(int*)((byte*)Enemy + 12) == 0 || *(int*)((byte*)Chara + 14956) == 0)
        {
            if (enter)
            {
                Scene = 0;
            }
        }
        else
        {
            CharaUpdata(Chara);
            EnemyUpdata(Enemy, Chara);
            EfectUpdata((CEfect*)Expansion);
            EfectUpdata((CEfect*)ExpansionEx);
        }
        if (KeyDown(0x1B))
        {
            Scene = 0;
        }
    }

    /// <summary>
    /// The camera stands 40 units behind the chara and 25 up.
    /// </summary>
    public static void GameRender()
    {
        byte* p = (byte*)Chara;
        float* position = (float*)(p + 14932);
        float yaw = *(int*)(p + 14928) * 0.017453292f;
        int hp = *(int*)(p + 14956), enemies = *(int*)((byte*)Enemy + 12);
        D3DXVECTOR3 eye, at, up;
        D3DXMATRIX view, projection;
        // The eye sits opposite the facing direction; at yaw 0 and position (150, 0, 150) it is at
        // (150, 25, 110), looking at (150, 5, 150).
        SetVector3(&eye, position[0] - MathF.Sin(yaw) * 40f, 25f, position[2] - MathF.Cos(yaw) * 40f);
        SetVector3(&at, position[0], 5f, position[2]);
        SetVector3(&up, 0f, 1f, 0f);
        BeginRender();
        // Transform states 2 and 3 are D3DTS_VIEW and D3DTS_PROJECTION.
        SetTransform(2u, D3DXMatrixLookAtLH(&view, &eye, &at, &up));
        // A 45-degree field of view with a 640 by 480 aspect, and near and far planes at 1 and
        // 1000.
        SetTransform(3u, D3DXMatrixPerspectiveFovLH(&projection, 0.7853982f, 640f / 480f, 1f, 1000f));
        DrawStage(Stage);
        DrawChara(Chara);
        DrawEnemy(Enemy);
        DrawEfect((CEfect*)Expansion);
        DrawEfect((CEfect*)ExpansionEx);
        DrawText(10, 10, "HP " + hp + "   ENEMY " + enemies + "   FPS " + GetFPS());
        if (enemies == 0 || hp == 0)
        {
            DrawText(240, 220, enemies == 0 ? "STAGE CLEAR" : "GAME OVER");
        }
        EndRender();
    }
}
