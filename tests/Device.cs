using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AssemblyFixture(typeof(Device))]

/// <summary>
/// One hidden window, device and set of game resources, made by the start's own functions.
/// </summary>
public sealed unsafe class Device
{
    public Device()
    {
        Assert.Equal(0, Module.InitGame());
    }

    [DllImport("USER32.dll")]
    static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, nuint dwExtraInfo);

    /// <summary>
    /// Presses and lets go of a key, running a scene's update with the key down and then up.
    /// </summary>
    public static void Press(int vKey, System.Action updata)
    {
        keybd_event((byte)vKey, 0, 0u, 0);
        updata();
        keybd_event((byte)vKey, 0, 2u, 0);
        updata();
    }
}
