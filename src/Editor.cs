/*
 * A stage editor scene. StageCreateUpdata moves a cursor over the stage's 10 x 10 byte map and
 * toggles enemy cells. It also cycles the stage number 1 to 3, saves the map to that stage's file,
 * or opens one through a file dialog. StageCreateRender draws the grid with the cursor cell in
 * brackets. Both work on the map whose pointer sits at offset 16 of Stage, so an edit shows in the
 * next render and is what SaveMap writes. EditName holds the header name set after a save or an
 * open.
 */
using System.Text;

unsafe partial class Module
{
    /// <summary>
    /// Working directory, captured by LoadGame into this 260-byte buffer, so OpenMap can restore it
    /// after the file dialog, which may change it.
    /// </summary>
    public static sbyte* StartDir = (sbyte*)Alloc(260u);
    public static int EditX, EditZ, EditStage = 1;
    public static string EditName = "";

    /// <summary>
    /// The map with row z = 0 at the bottom, as the game's camera first sees it.
    /// </summary>
    public static void StageCreateRender()
    {
        sbyte* map = *(sbyte**)((byte*)Stage + 16);
        BeginRender();
        DrawText(20, 10, "STAGE " + EditStage + "   " + EditName);
        for (int z = 0; z < 10; z++)
        {
            var row = new StringBuilder();
            for (int x = 0; x < 10; x++)
            {
                // Only a byte of 1 shows as an enemy; cell (x 3, z 2) is map[23].
                char cell = map[z * 10 + x] == 1 ? 'E' : '.';
                row.Append(x == EditX && z == EditZ ? "[" + cell + "]" : " " + cell + " ");
            }
            // Higher z is drawn higher on screen: z = 0 lands at y 376 and z = 9 at 376 - 288 =
            // 88.
            DrawText(160, 376 - z * 32, row.ToString());
        }
        DrawText(20, 440, "Space: enemy  N: stage  S: save  L: open  Esc: back");
        EndRender();
    }

    public static void StageCreateUpdata()
    {
        sbyte* map = *(sbyte**)((byte*)Stage + 16);
        if (KeyDown(0x25) && EditX > 0)
        {
            EditX--;
        }
        if (KeyDown(0x27) && EditX < 9)
        {
            EditX++;
        }
        // Up raises z to match the render, where row 9 is at the top.
        if (KeyDown(0x26) && EditZ < 9)
        {
            EditZ++;
        }
        if (KeyDown(0x28) && EditZ > 0)
        {
            EditZ--;
        }
        if (KeyDown(0x20))
        {
            // XOR with 1 flips a cell between 0 and 1.
            map[EditZ * 10 + EditX] ^= 1;
        }
        if (KeyDown(0x4E))
        {
            // Cycles 1 to 2 to 3 and back to 1.
            EditStage = EditStage % 3 + 1;
        }
        if (KeyDown(0x53))
        {
            // The path is pinned as a NUL-terminated ASCII string for SaveMap, and the header name
            // changes only when the save succeeds.
            fixed (byte* name = StageFile(EditStage))
            {
                if (SaveMap(Stage, (sbyte*)name))
                {
                    EditName = new string(NameCut((sbyte*)name));
                }
            }
        }
        if (KeyDown(0x4C))
        {
            OpenMap();
        }
        if (KeyDown(0x1B))
        {
            Scene = 0;
        }
    }

    /// <summary>
    /// OPENFILENAMEA: size 0, owner 4, filter 12, file 28, its size 32, flags 52.
    /// </summary>
    public static void OpenMap()
    {
        // Buffer the dialog fills with the chosen path; its size is written at offset 32.
        byte* file = stackalloc byte[260];
        tagOFNA ofn = default;
        byte* o = (byte*)&ofn;
        *(int*)o = sizeof(tagOFNA);
        *(HWND__**)(o + 4) = hWnd;
        *(byte**)(o + 28) = file;
        *(int*)(o + 32) = 260;
        // OFN_PATHMUSTEXIST | OFN_FILEMUSTEXIST
        *(uint*)(o + 52) = 0x1800u;
        // Filter entries are NUL-separated and the list ends in a double NUL; the pinned pointer
        // is valid only inside this block, so the dialog runs here.
        fixed (byte* filter = "Stage (*.dat)\0*.dat\0\0"u8)
        {
            *(byte**)(o + 12) = filter;
            if (GetOpenFileNameA(&ofn) != 0)
            {
                EditorOpen((sbyte*)file);
            }
        }
        // Restored whether or not a file was picked, so the relative data\ paths used by StageFile
        // keep resolving.
        SetCurrentDirectoryA(StartDir);
    }

    public static void EditorOpen(sbyte* file)
    {
        EditName = LoadMap(Stage, file) ? new string(NameCut(file)) : "BAD FILE";
    }
}
