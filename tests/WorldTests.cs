/*
 * Checks collision boxes, map loading with enemy placement, effect lifetimes and enemy list
 * release, each on objects the tests allocate or on the shared stage and enemy list.
 */
using System.IO;
using Xunit;

public unsafe class WorldTests
{
    /// <summary>
    /// Makes a box 2 long on each side at (x, 0, z), turned by yaw degrees; the misses below show
    /// it reaches 1 from its centre.
    /// </summary>
    static BBOX* Box(float x, float z, float yaw)
    {
        BBOX* box = (BBOX*)Module.Alloc((uint)sizeof(BBOX));
        Module.InitBox(box, 2f, 2f, 2f, 0f, 0f, 0f);
        float* p = stackalloc float[3] { x, 0f, z };
        Module.PlaceBox(box, yaw, (D3DXVECTOR3*)p);
        return box;
    }

    [Fact]
    public void BoxesHitOnlyWhenTheyOverlapAsTurned()
    {
        BBOX* a = Box(0f, 0f, 0f);
        Assert.True(Module.HitBox(a, Box(1.5f, 0.5f, 0f)));
        Assert.False(Module.HitBox(a, Box(5f, 0f, 0f)));
        // a corner reaches it only unturned; an edge reaches it only turned by 45 degrees
        Assert.True(Module.HitBox(a, Box(1.9f, 1.9f, 0f)));
        Assert.False(Module.HitBox(a, Box(1.9f, 1.9f, 45f)));
        Assert.False(Module.HitBox(a, Box(2.3f, 0f, 0f)));
        Assert.True(Module.HitBox(a, Box(2.3f, 0f, 45f)));
    }

    [Fact]
    public void AMapPlacesAnEnemyAtEachMarkedCellAndAShortMapIsRefused()
    {
        fixed (byte* name = "data\\stage1.dat\0"u8, shortName = "short.dat\0"u8)
        {
            Assert.True(Module.LoadMap(Module.Stage, (sbyte*)name));
            File.WriteAllBytes("short.dat", new byte[99]);
            // A 99-byte file is refused, and the map keeps the stage1 bytes loaded before it.
            Assert.False(Module.LoadMap(Module.Stage, (sbyte*)shortName));
        }
        sbyte* map = *(sbyte**)((byte*)Module.Stage + 16);
        Assert.Equal(File.ReadAllBytes("data/stage1.dat"), new System.Span<byte>(map, 100).ToArray());
        Module.PlaceEnemies(Module.Enemy, Module.Stage);
        var cells = new System.Collections.Generic.List<float>();
        // Walks the list from the head at 4 through the next pointer at 672, collecting x at 24
        // and z at 32.
        for (byte* e = *(byte**)((byte*)Module.Enemy + 4); e != null; e = *(byte**)(e + 672))
        {
            cells.Add(*(float*)(e + 24));
            cells.Add(*(float*)(e + 32));
        }
        // Each position is 15 plus a multiple of 30, one for each marked cell.
        Assert.Equal(new float[] { 135, 15, 45, 45, 255, 45, 45, 255, 255, 255 }, cells);
        Assert.Equal(5, *(int*)((byte*)Module.Enemy + 12));
    }

    [Fact]
    public void AnEffectIsGoneWhenItsFramesRunOut()
    {
        CEfect* efect = (CEfect*)Module.Alloc((uint)sizeof(CExpansion));
        Module.InitEfect(efect, 0.5f, 0xFFFFFFu);
        float* p = stackalloc float[3];
        Module.AddEfect(efect, (D3DXVECTOR3*)p);
        Module.AddEfect(efect, (D3DXVECTOR3*)p);
        // Both effects are added at once, so both are still alive after 29 updates, and the 30th
        // update empties the list at 8 and 12.
        for (int i = 0; i < 29; i++)
        {
            Module.EfectUpdata(efect);
        }
        Assert.True(*(void**)((byte*)efect + 8) != null);
        Module.EfectUpdata(efect);
        Assert.True(*(void**)((byte*)efect + 8) == null && *(void**)((byte*)efect + 12) == null);
        Module.AddEfect(efect, (D3DXVECTOR3*)p);
        Module.ReleaseExpansion((CExpansion*)efect);
        // Releasing with an effect still in the list clears it and the pointer at 0.
        Assert.True(*(void**)((byte*)efect + 8) == null && *(void**)efect == null);
    }

    [Fact]
    public void ReleaseEnemyLeavesAnEmptyList()
    {
        CEnemy* enemy = (CEnemy*)Module.Alloc((uint)sizeof(CEnemy));
        Module.LoadEnemy(enemy);
        Module.AddEnemy(enemy, 1, 1);
        Module.AddEnemy(enemy, 2, 2);
        Module.ReleaseEnemy(enemy);
        // After release the list pointers at 4 and 8 and the pointer at 20 are all null.
        Assert.True(*(void**)((byte*)enemy + 4) == null && *(void**)((byte*)enemy + 8) == null && *(void**)((byte*)enemy + 20) == null);
    }
}
