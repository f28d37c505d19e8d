/*
 * Checks the pure helpers of the start module (stage clamping, damage, file-name cutting, frame
 * counting) and the option scene that writes the level and reads it back.
 */
using System.Text;
using Xunit;

public unsafe class StartTests
{
    [Fact]
    public void ClampToStageKeepsXAndZInsideAndLeavesY()
    {
        // X and z are clamped into 0.7 to 299.3; y is not touched.
        float* p = stackalloc float[3] { -5f, -7f, 400f };
        Module.ClampToStage(null, (D3DXVECTOR3*)p);
        Assert.Equal(new[] { 0.7f, -7f, 299.3f }, new[] { p[0], p[1], p[2] });
    }

    [Fact]
    public void DamageCalculationHalvesAtkLessAQuarterOfDef()
    {
        // The result has a random part, so the range is checked many times. For 30 and 20 the base
        // is 30/2 - 20/4 = 10, and for 10 and 40 it is 5 - 10 = -5, which is not clamped at zero.
        for (int i = 0; i < 20; i++)
        {
            Assert.InRange(Module.DamageCalculation(30, 20), 10, 11);
            Assert.InRange(Module.DamageCalculation(10, 40), -5, -4);
        }
    }

    [Fact]
    public void NameCutPointsAfterTheLastSeparator()
    {
        fixed (byte* path = "c:\\dir/sub\\a.x\0"u8, plain = "a.x\0"u8)
        {
            // In c:\dir/sub\a.x the last separator is the backslash at index 10, so the name
            // starts at 11.
            Assert.True(Module.NameCut((sbyte*)path) == (sbyte*)path + 11);
            Assert.True(Module.NameCut((sbyte*)plain) == (sbyte*)plain);
        }
    }

    [Fact]
    public void GetFPSReportsTheCallsOfTheLastFinishedWindow()
    {
        // Resets the counters so that the first window starts now; GetFPS stays 0 until the window
        // ends and then reports the calls made within it.
        uint start = Module.km = Module.timeGetTime();
        Module.kn = 0;
        Module.kk = 0;
        int calls = 0, fps;
        do
        {
            fps = Module.GetFPS();
            calls++;
            Module.Sleep(5u);
        }
        while (fps == 0);
        Assert.Equal(calls, fps);
        Assert.True(Module.kl - start >= 1000u);
    }

    [Fact]
    public void OptionSavesTheLevelThatTheStartReadsBack()
    {
        Module.Scene = 3;
        Module.Level = 1;
        Device.Press(0x27, Module.OptionUpdata);
        Device.Press(0x27, Module.OptionUpdata);
        Device.Press(0x27, Module.OptionUpdata);
        Assert.Equal(3, Module.Level);
        // Enter keeps level 3, returns to scene 0 and saves it where ReadLevel finds it.
        Device.Press(0x0D, Module.OptionUpdata);
        Assert.Equal(0, Module.Scene);
        Assert.Equal(3, Module.ReadLevel());

        Module.Scene = 3;
        Device.Press(0x25, Module.OptionUpdata);
        // Escape leaves after a left press without keeping the change, so Level stays 3.
        Device.Press(0x1B, Module.OptionUpdata);
        Assert.Equal(0, Module.Scene);
        Assert.Equal(3, Module.Level);
    }
}
