/*
 * Loads skinned and static X files through the module and checks frames, bone links, drawn
 * vertices, materials and release by raw offsets.
 */
using System.IO;
using Xunit;

public unsafe class ModelTests
{
    /// <summary>
    /// Returns the model even when loading fails, so each caller must check hr before using it.
    /// </summary>
    static CSkinXFile* Load(string file, out int hr)
    {
        CSkinXFile* model = Module.InitSkinXFile((CSkinXFile*)Module.Alloc((uint)sizeof(CSkinXFile)));
        fixed (byte* name = System.Text.Encoding.ASCII.GetBytes(file + "\0"))
        {
            hr = Module.LoadSkinXFile(model, (sbyte*)name);
        }
        return model;
    }

    [Fact]
    public void ASkinnedModelFollowsItsBoneWhenDrawn()
    {
        CSkinXFile* model = Load("data\\chara0.x", out int hr);
        Assert.Equal(0, hr);
        _D3DXFRAME* root = *(_D3DXFRAME**)model;
        byte* container = *(byte**)((byte*)root + 68);
        _D3DXFRAME* bone;
        fixed (byte* name = "Bone\0"u8)
        {
            bone = Module.D3DXFrameFind(root, (sbyte*)name);
        }
        // The first bone matrix pointer of the mesh container is the matrix stored at offset 80 of
        // the frame named Bone.
        Assert.True((*(D3DXMATRIX***)(container + 44))[0] == (D3DXMATRIX*)((byte*)bone + 80));

        D3DXMATRIX world;
        Module.D3DXMatrixTranslation(&world, 10f, 0f, 0f);
        Module.BeginRender();
        Module.vx(model, Module.lpD3DDevice, world);
        Module.EndRender();
        void* drawn = *(void**)(container + 8);
        float* vertex;
        ((delegate* unmanaged[Stdcall]<void*, uint, float**, int>)Module.Vt(drawn, 15))(drawn, 0x10u, &vertex);
        Assert.Equal(new[] { 8f, 0f, -2f }, new[] { vertex[0], vertex[1], vertex[2] });
        ((delegate* unmanaged[Stdcall]<void*, int>)Module.Vt(drawn, 16))(drawn);

        Module.vy(model);
        Assert.True(*(void**)model == null && *(void**)((byte*)model + 4) == null);
    }

    [Fact]
    public void AModelFailsWhenABoneHasNoFrameOrTheFileIsMissing()
    {
        // Renames the weights' bone so that no frame matches it, which must make the load return
        // E_FAIL.
        File.WriteAllText("nobone.x", File.ReadAllText("data/chara0.x").Replace("SkinWeights { \"Bone\"", "SkinWeights { \"None\""));
        Load("nobone.x", out int hr);
        Assert.Equal(unchecked((int)0x80004005), hr);
        Load("data\\missing.x", out hr);
        Assert.True(hr < 0);
    }

    [Fact]
    public void AStaticModelLoadsWithItsMaterialAndDraws()
    {
        CXFile* stage = Module.InitXFile((CXFile*)Module.Alloc((uint)sizeof(CXFile)));
        fixed (byte* name = "data\\stage.x\0"u8)
        {
            Assert.Equal(0, Module.LoadXFile(stage, (sbyte*)name));
        }
        float* material = *(float**)((byte*)stage + 4);
        Assert.Equal(1u, *(uint*)((byte*)stage + 12));
        // Floats 12 to 14 of the first material, out of a count of 1, come from the file.
        Assert.Equal(new[] { 0.3f, 0.5f, 0.3f }, new[] { material[12], material[13], material[14] });
        Module.BeginRender();
        Module.DrawXFile(stage);
        Module.EndRender();
        Module.ReleaseXFile(stage);
        Assert.True(*(void**)stage == null);
    }
}
