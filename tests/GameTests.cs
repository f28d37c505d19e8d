/*
 * Drives whole game scenes through the shared device and the module's globals, then checks state
 * by raw offsets into the character, enemy list, stage and effect objects. Key presses go through
 * Device.Press, so each check covers one update with the key down and one with it up.
 */
using System.IO;
using Xunit;

public unsafe class GameTests
{
    static byte* Chara => (byte*)Module.Chara;

    /// <summary>
    /// Reads the int at offset 12 of the enemy list, which PlaceEnemies and StartGame set to the
    /// number of enemies placed.
    /// </summary>
    static int Enemies => *(int*)((byte*)Module.Enemy + 12);

    /// <summary>
    /// Removes the head enemy (offset 4) until the count reaches zero, adds one enemy, and moves
    /// the character to (x, 0, z). UpdateCharaBoxes runs afterwards so that the hit boxes follow
    /// the new position before any hit test.
    /// </summary>
    static byte* NewGameWithOneEnemy(float x, float z)
    {
        Assert.True(Module.StartGame(1));
        while (Enemies > 0)
        {
            Module.RemoveEnemy(Module.Enemy, *(ENEMY**)((byte*)Module.Enemy + 4));
        }
        byte* enemy = (byte*)Module.AddEnemy(Module.Enemy, 5, 5);
        Module.SetVector3((D3DXVECTOR3*)(Chara + 14932), x, 0f, z);
        Module.UpdateCharaBoxes(Module.Chara);
        return enemy;
    }

    [Fact]
    public void ANewGameHasTheStagesEnemiesAndFullHP()
    {
        *(int*)(Chara + 14956) = 3;
        Assert.True(Module.StartGame(1));
        Assert.Equal(2, Module.Scene);
        Assert.Equal(5, Enemies);
        Assert.Equal(100, *(int*)(Chara + 14956));
    }

    [Fact]
    public void AnAttackHitsAnEnemyInFrontOncePerAttackUntilItIsRemoved()
    {
        byte* enemy = NewGameWithOneEnemy(165f, 159f);
        Device.Press(0x5A, () => Module.CharaUpdata(Module.Chara));
        for (int i = 0; i < 40; i++)
        {
            Module.CharaUpdata(Module.Chara);
        }
        // One attack plus 40 frames takes the enemy's int at 8 into 19 to 20. The field at 14620
        // then returns to 0, and the effect list at 8 is no longer empty.
        Assert.InRange(*(int*)(enemy + 8), 19, 20);
        Assert.Equal(0, *(sbyte*)(Chara + 14620));
        Assert.True(*(void**)((byte*)Module.Expansion + 8) != null);
        for (int attack = 0; attack < 2; attack++)
        {
            Device.Press(0x5A, () => Module.CharaUpdata(Module.Chara));
            for (int i = 0; i < 40; i++)
            {
                Module.CharaUpdata(Module.Chara);
            }
        }
        // Two more attacks after the first remove the enemy, so the count drops to 0.
        Assert.Equal(0, Enemies);
    }

    [Fact]
    public void AnEnemyNextToTheCharaHitsItButNotWhileItIsDamaged()
    {
        Module.Level = 1;
        byte* enemy = NewGameWithOneEnemy(165f, 162f);
        *(int*)(enemy + 12) = 20;
        *(int*)(enemy + 520) = 59;
        Module.EnemyUpdata(Module.Enemy, Module.Chara);
        Assert.InRange(*(int*)(Chara + 14956), 91, 92);
        // One update sets the int at 14644 to 8. A second update with the same values leaves the
        // int at 14956 where the first hit put it.
        Assert.Equal(8, *(int*)(Chara + 14644));
        *(int*)(enemy + 520) = 59;
        Module.EnemyUpdata(Module.Enemy, Module.Chara);
        Assert.InRange(*(int*)(Chara + 14956), 91, 92);
    }

    [Fact]
    public void TheCharaCannotLeaveTheStage()
    {
        NewGameWithOneEnemy(1f, 1f);
        *(int*)(Chara + 14928) = 180;
        Device.Press(0x26, () =>
        {
            for (int i = 0; i < 10; i++)
            {
                Module.CharaUpdata(Module.Chara);
            }
        });
        // The character starts at z = 1, and ten updates with the up key held stop at the 0.7
        // bound that ClampToStage keeps.
        Assert.True(*(float*)(Chara + 14940) >= 0.7f && *(float*)(Chara + 14940) < 1f);
    }

    [Fact]
    public void AMapSavedInTheEditorIsTheMapAGameStartsOn()
    {
        Module.Scene = 4;
        sbyte* map = *(sbyte**)((byte*)Module.Stage + 16);
        for (int i = 0; i < 100; i++)
        {
            map[i] = 0;
        }
        Module.EditX = 0;
        Module.EditZ = 0;
        Module.EditStage = 1;
        Device.Press(0x20, Module.StageCreateUpdata);
        Device.Press(0x27, Module.StageCreateUpdata);
        Device.Press(0x26, Module.StageCreateUpdata);
        Device.Press(0x20, Module.StageCreateUpdata);
        Device.Press(0x4E, Module.StageCreateUpdata);
        Device.Press(0x53, Module.StageCreateUpdata);
        Assert.Equal("stage2.dat", Module.EditName);
        byte[] saved = File.ReadAllBytes("data/stage2.dat");
        Assert.Equal(new System.Span<byte>(map, 100).ToArray(), saved);
        // Space marks cell 0. Right and up move the cursor, and a second space marks cell 11, so
        // the two saved cells add up to 2.
        Assert.Equal(2, saved[0] + saved[11]);

        // A 10-byte file is refused: the name shows BAD FILE and the map keeps what was saved.
        File.WriteAllBytes("short.dat", new byte[10]);
        fixed (byte* name = "short.dat\0"u8)
        {
            Module.EditorOpen((sbyte*)name);
        }
        Assert.Equal("BAD FILE", Module.EditName);
        Assert.Equal(saved, new System.Span<byte>(*(sbyte**)((byte*)Module.Stage + 16), 100).ToArray());

        Assert.True(Module.StartGame(2));
        // Starting on the saved map places one enemy for each of its two marked cells.
        Assert.Equal(2, Enemies);
    }
}
