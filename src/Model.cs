/*
 * Loads and draws meshes from DirectX .x files with D3DX: plain meshes through LoadXFile,
 * DrawXFile and ReleaseXFile, and skinned hierarchies through an ID3DXAllocateHierarchy. That
 * allocator's four callbacks are managed functions placed by te in a vtable built in code. During
 * D3DXLoadMeshHierarchyFromXA the callbacks build frames and mesh containers, copy materials and
 * load textures from the folder of ModelFile, which is set just before the load. vr points a
 * container's bone slots at frames' combined matrices, vx combines the matrices down the tree from
 * a world matrix, vu skins and draws one container, and vy destroys the hierarchy.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

unsafe partial class Module
{
    const uint D3DXMESH_MANAGED = 0x220;
    /// <summary>
    /// One vtable, built on first use, shared by every hierarchy object.
    /// </summary>
    static void** HierarchyVtbl;
    // The .x file being loaded, for its textures' folder
    static sbyte* ModelFile;

    [DllImport("D3DX9_43.dll", EntryPoint = "D3DXFrameDestroy", CallingConvention = CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int D3DXFrameDestroy(_D3DXFRAME* pFrameRoot, ID3DXAllocateHierarchy* pAlloc);

    public static void te(MY_HIERARCHY* hierarchy)
    {
        if (HierarchyVtbl == null)
        {
            // Four 4-byte slots, in the interface's order: CreateFrame, CreateMeshContainer,
            // DestroyFrame, DestroyMeshContainer.
            HierarchyVtbl = (void**)@new(16u);
            HierarchyVtbl[0] = (delegate* unmanaged[Stdcall]<MY_HIERARCHY*, sbyte*, _D3DXFRAME**, int>)&CreateFrame;
            HierarchyVtbl[1] = (delegate* unmanaged[Stdcall]<MY_HIERARCHY*, sbyte*, byte*, byte*, void*, uint, uint*, ID3DXSkinInfo*, MYMESHCONTAINER**, int>)&CreateMeshContainer;
            HierarchyVtbl[2] = (delegate* unmanaged[Stdcall]<MY_HIERARCHY*, _D3DXFRAME*, int>)&DestroyFrameCallback;
            HierarchyVtbl[3] = (delegate* unmanaged[Stdcall]<MY_HIERARCHY*, MYMESHCONTAINER*, int>)&DestroyMeshContainer;
        }
        *(void***)hierarchy = HierarchyVtbl;
    }

    static uint ComUInt(void* com, int slot)
    {
        // Calls a method that takes no arguments and returns a uint, such as AddRef at slot 1.
        return ((delegate* unmanaged[Stdcall]<void*, uint>)Vt(com, slot))(com);
    }

    static sbyte* CopyName(sbyte* name)
    {
        if (name == null)
        {
            return null;
        }
        // The copy belongs to the frame or container and is freed by delete.
        return strcpy((sbyte*)@new((uint)lstrlenA(name) + 1u), name);
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    static int CreateFrame(MY_HIERARCHY* hierarchy, sbyte* name, _D3DXFRAME** ppNewFrame)
    {
        byte* frame = (byte*)InitMyFrame((MYFRAME*)Alloc((uint)sizeof(MYFRAME)));
        *(sbyte**)frame = CopyName(name);
        // Offset 4 is the frame's own transform and 80 its combined matrix, which
        // UpdateFrameMatrices fills.
        D3DXMatrixIdentity((D3DXMATRIX*)(frame + 4));
        D3DXMatrixIdentity((D3DXMATRIX*)(frame + 80));
        *ppNewFrame = (_D3DXFRAME*)frame;
        return 0;
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    static int DestroyFrameCallback(MY_HIERARCHY* hierarchy, _D3DXFRAME* frame)
    {
        return DestroyFrame(hierarchy, frame);
    }

    /// <summary>
    /// Copies n D3DXMATERIALs (72 bytes) into D3DMATERIAL9s (68) and loads their textures from
    /// the model's folder.
    /// </summary>
    static void CopyMaterials(byte* from, uint n, sbyte* model, byte** materials, IDirect3DTexture9*** textures)
    {
        *materials = (byte*)Alloc(n * 68u);
        *textures = (IDirect3DTexture9**)Alloc(n * 4u);
        sbyte* path = stackalloc sbyte[520];
        for (uint i = 0; i < n; i++)
        {
            // The first 68 bytes of a D3DXMATERIAL form its D3DMATERIAL9, and the texture name
            // pointer follows at 68.
            memcpy(*materials + i * 68u, from + i * 72u, 68u);
            sbyte* texture = *(sbyte**)(from + i * 72u + 68u);
            if (texture != null)
            {
                // Everything before NameCut's result in the model path is copied as the prefix,
                // then NameCut of the texture name is appended.
                uint folder = (uint)(NameCut(model) - model);
                memcpy(path, model, folder);
                path[folder] = 0;
                // Materials without a texture keep the null slot from Alloc's zero fill.
                D3DXCreateTextureFromFileA(lpD3DDevice, strcat(path, NameCut(texture)), *textures + i);
            }
        }
    }

    /// <summary>
    /// Container: 8 drawn mesh, 12 materials, 20 count, 28 skin info; 36 textures, 40 original
    /// mesh, 44 bone matrix pointers, 48 bone offsets. A skinned mesh is drawn from a clone.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    static int CreateMeshContainer(MY_HIERARCHY* hierarchy, sbyte* name, byte* pMeshData, byte* pMaterials, void* pEffectInstances, uint NumMaterials, uint* pAdjacency, ID3DXSkinInfo* pSkinInfo, MYMESHCONTAINER** ppNewMeshContainer)
    {
        byte* m = (byte*)Alloc((uint)sizeof(MYMESHCONTAINER));
        *(sbyte**)m = CopyName(name);
        ID3DXMesh* mesh = *(ID3DXMesh**)(pMeshData + 4);
        // AddRef, because the container keeps the mesh; DestroyMeshContainer releases it.
        ComUInt(mesh, 1);
        *(int*)(m + 4) = 1;
        *(ID3DXMesh**)(m + 8) = mesh;
        *(uint*)(m + 20) = NumMaterials;
        CopyMaterials(pMaterials, NumMaterials, ModelFile, (byte**)(m + 12), (IDirect3DTexture9***)(m + 36));
        if (pSkinInfo != null)
        {
            ComUInt(pSkinInfo, 1);
            *(ID3DXSkinInfo**)(m + 28) = pSkinInfo;
            *(ID3DXMesh**)(m + 40) = mesh;
            // CloneMeshFVF with the mesh's own FVF
            ((delegate* unmanaged[Stdcall]<ID3DXMesh*, uint, uint, IDirect3DDevice9*, ID3DXMesh**, int>)Vt(mesh, 11))(mesh, D3DXMESH_MANAGED, ComUInt(mesh, 6), lpD3DDevice, (ID3DXMesh**)(m + 8));
            // Bone count; one 64-byte offset matrix and one 4-byte matrix pointer slot are
            // allocated per bone.
            uint bones = ComUInt(pSkinInfo, 9);
            byte* offsets = (byte*)Alloc(bones * 64u);
            *(byte**)(m + 48) = offsets;
            *(void**)(m + 44) = Alloc(bones * 4u);
            for (uint i = 0; i < bones; i++)
            {
                // Copies each bone's offset matrix from the skin info, so the container owns its
                // own copy.
                memcpy(offsets + i * 64u, ((delegate* unmanaged[Stdcall]<ID3DXSkinInfo*, uint, void*>)Vt(pSkinInfo, 17))(pSkinInfo, i), 64u);
            }
        }
        *ppNewMeshContainer = (MYMESHCONTAINER*)m;
        return 0;
    }

    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    static int DestroyMeshContainer(MY_HIERARCHY* hierarchy, MYMESHCONTAINER* meshContainer)
    {
        byte* m = (byte*)meshContainer;
        // Releases one texture per material; then the name, materials, texture array, bone
        // pointers and offsets are freed at 0, 12, 36, 44 and 48.
        for (uint i = 0; i < *(uint*)(m + 20); i++)
        {
            Release((*(IDirect3DTexture9***)(m + 36))[i]);
        }
        Release(*(void**)(m + 8));
        Release(*(void**)(m + 28));
        Release(*(void**)(m + 40));
        foreach (int offset in new[] { 0, 12, 36, 44, 48 })
        {
            delete(*(void**)(m + offset));
        }
        delete(m);
        return 0;
    }

    /// <summary>
    /// Loads a skinned hierarchy into the CSkinXFile (root frame at 0, animation controller at 4)
    /// with its allocator at 24.
    /// </summary>
    public static int LoadSkinXFile(CSkinXFile* skinXFile, sbyte* fname)
    {
        byte* p = (byte*)skinXFile;
        ModelFile = fname;
        // The allocator at p + 24 receives the callbacks; the root frame is written at p and the
        // animation controller at p + 4.
        int hr = D3DXLoadMeshHierarchyFromXA(fname, D3DXMESH_MANAGED, lpD3DDevice, (ID3DXAllocateHierarchy*)(p + 24), null, (_D3DXFRAME**)p, (ID3DXAnimationController**)(p + 4));
        if (hr < 0)
        {
            return hr;
        }
        // Bone pointers are resolved only after the whole tree exists, since bones are found by
        // name.
        return SetupBoneMatrixPointers(skinXFile, skinXFile, *(_D3DXFRAME**)p);
    }

    public static int vr(CSkinXFile* skinXFile, CSkinXFile* target, _D3DXMESHCONTAINER* meshContainer)
    {
        byte* m = (byte*)meshContainer;
        ID3DXSkinInfo* skin = *(ID3DXSkinInfo**)(m + 28);
        if (skin == null)
        {
            return 0;
        }
        // Each bone name is looked up in the target's frame tree; a missing bone returns E_FAIL
        // with the earlier slots already set.
        for (uint i = 0; i < ComUInt(skin, 9); i++)
        {
            // GetBoneName
            _D3DXFRAME* frame = D3DXFrameFind(*(_D3DXFRAME**)target, ((delegate* unmanaged[Stdcall]<ID3DXSkinInfo*, uint, sbyte*>)Vt(skin, 15))(skin, i));
            if (frame == null)
            {
                return E_FAIL;
            }
            (*(D3DXMATRIX***)(m + 44))[i] = (D3DXMATRIX*)((byte*)frame + 80);
        }
        return 0;
    }

    static void UpdateFrameMatrices(_D3DXFRAME* frame, D3DXMATRIX* parent)
    {
        byte* f = (byte*)frame;
        // Combined equals the frame's transform times the parent's combined matrix.
        D3DXMatrixMultiply((D3DXMATRIX*)(f + 80), (D3DXMATRIX*)(f + 4), parent);
        if (*(_D3DXFRAME**)(f + 72) != null)
        {
            // A sibling shares this frame's parent, while the child at 76 inherits this frame's
            // combined matrix.
            UpdateFrameMatrices(*(_D3DXFRAME**)(f + 72), parent);
        }
        if (*(_D3DXFRAME**)(f + 76) != null)
        {
            UpdateFrameMatrices(*(_D3DXFRAME**)(f + 76), (D3DXMATRIX*)(f + 80));
        }
    }

    public static void vx(CSkinXFile* skinXFile, IDirect3DDevice9* device, D3DXMATRIX matrix)
    {
        // A null root, before loading or after vy, draws nothing.
        _D3DXFRAME* root = *(_D3DXFRAME**)skinXFile;
        if (root != null)
        {
            UpdateFrameMatrices(root, &matrix);
            DrawFrame(skinXFile, device, root);
        }
    }

    /// <summary>
    /// CPU skinning from the original mesh (40) into the drawn one (8): each influenced position is
    /// the weighted sum of the position through bone offset x bone's combined matrix.
    /// </summary>
    static void SkinMesh(byte* m, ID3DXSkinInfo* skin)
    {
        ID3DXMesh* source = *(ID3DXMesh**)(m + 40);
        ID3DXMesh* drawn = *(ID3DXMesh**)(m + 8);
        // Vertex count and byte stride, taken from slots 5 and 8.
        uint count = ComUInt(source, 5), stride = ComUInt(source, 8);
        byte* from, to;
        // LockVertexBuffer, D3DLOCK_READONLY for the source
        ((delegate* unmanaged[Stdcall]<ID3DXMesh*, uint, byte**, int>)Vt(source, 15))(source, 0x10u, &from);
        ((delegate* unmanaged[Stdcall]<ID3DXMesh*, uint, byte**, int>)Vt(drawn, 15))(drawn, 0u, &to);
        // All vertex data is copied, then the 12 position bytes of each vertex are zeroed so the
        // bone loop can sum weighted positions into them; normals and other fields stay as copied.
        memcpy(to, from, count * stride);
        for (uint v = 0; v < count; v++)
        {
            memset(to + v * stride, 0, 12u);
        }
        for (uint bone = 0; bone < ComUInt(skin, 9); bone++)
        {
            D3DXMATRIX matrix;
            // The bone's offset matrix times its frame's combined matrix.
            D3DXMatrixMultiply(&matrix, (D3DXMATRIX*)(*(byte**)(m + 48) + bone * 64u), (*(D3DXMATRIX***)(m + 44))[bone]);
            uint n = ((delegate* unmanaged[Stdcall]<ID3DXSkinInfo*, uint, uint>)Vt(skin, 5))(skin, bone);
            // One block holds n indices, then n weights, each 4 bytes, plus 4 spare; n = 10 gives
            // 84 bytes with weights starting at byte 40.
            uint* vertices = (uint*)@new(n * 8u + 4u);
            float* weights = (float*)(vertices + n);
            ((delegate* unmanaged[Stdcall]<ID3DXSkinInfo*, uint, uint*, float*, int>)Vt(skin, 6))(skin, bone, vertices, weights);
            for (uint i = 0; i < n; i++)
            {
                D3DXVECTOR3 position;
                D3DXVec3TransformCoord(&position, (D3DXVECTOR3*)(from + vertices[i] * stride), &matrix);
                // Weighted results add up; weights 0.25 and 0.75 from two bones yield a blend of
                // both transformed positions.
                AddAssignVector3((D3DXVECTOR3*)(to + vertices[i] * stride), ScaleVector3(&position, &position, weights[i]));
            }
            delete(vertices);
        }
        // Unlocks both vertex buffers through slot 16.
        ComUInt(source, 16);
        ComUInt(drawn, 16);
    }

    public static void SetTransform(uint state, D3DXMATRIX* matrix)
    {
        ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, D3DXMATRIX*, int>)Vt(lpD3DDevice, 44))(lpD3DDevice, state, matrix);
    }

    static void DrawSubsets(ID3DXMesh* mesh, byte* materials, IDirect3DTexture9** textures, uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            // SetMaterial, SetTexture, DrawSubset
            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, byte*, int>)Vt(lpD3DDevice, 49))(lpD3DDevice, materials + i * 68u);
            ((delegate* unmanaged[Stdcall]<IDirect3DDevice9*, uint, IDirect3DTexture9*, int>)Vt(lpD3DDevice, 65))(lpD3DDevice, 0u, textures[i]);
            ((delegate* unmanaged[Stdcall]<ID3DXMesh*, uint, int>)Vt(mesh, 3))(mesh, i);
        }
    }

    public static void vu(CSkinXFile* skinXFile, IDirect3DDevice9* device, MYMESHCONTAINER* meshContainer, MYFRAME* frame)
    {
        byte* m = (byte*)meshContainer;
        ID3DXSkinInfo* skin = *(ID3DXSkinInfo**)(m + 28);
        D3DXMATRIX world = *(D3DXMATRIX*)((byte*)frame + 80);
        if (skin != null)
        {
            SkinMesh(m, skin);
            // Skinned positions already include the frame transforms, so the world is set to
            // identity to avoid applying them twice.
            D3DXMatrixIdentity(&world);
        }
        // State 256 is the world transform.
        SetTransform(256u, &world);
        DrawSubsets(*(ID3DXMesh**)(m + 8), *(byte**)(m + 12), *(IDirect3DTexture9***)(m + 36), *(uint*)(m + 20));
    }

    public static void vy(CSkinXFile* skinXFile)
    {
        byte* p = (byte*)skinXFile;
        if (*(_D3DXFRAME**)p != null)
        {
            // D3DXFrameDestroy calls back into the same allocator, so each frame and container
            // goes through DestroyFrame and DestroyMeshContainer.
            D3DXFrameDestroy(*(_D3DXFRAME**)p, (ID3DXAllocateHierarchy*)(p + 24));
        }
        Release(*(void**)(p + 4));
        *(void**)p = null;
        *(void**)(p + 4) = null;
    }

    public static void rq(CSkinObject* skinObject)
    {
        *(CSkinXFile**)skinObject = null;
    }

    public static int LoadXFile(CXFile* xFile, sbyte* fname)
    {
        byte* p = (byte*)xFile;
        ID3DXBuffer* buffer;
        // Writes the mesh at offset 0 and the material count at 12; the material buffer goes to
        // the local.
        int hr = D3DXLoadMeshFromXA(fname, D3DXMESH_MANAGED, lpD3DDevice, null, &buffer, null, (uint*)(p + 12), (ID3DXMesh**)p);
        if (hr >= 0)
        {
            // ID3DXBuffer::GetBufferPointer
            CopyMaterials((byte*)((delegate* unmanaged[Stdcall]<ID3DXBuffer*, void*>)Vt(buffer, 3))(buffer), *(uint*)(p + 12), fname, (byte**)(p + 4), (IDirect3DTexture9***)(p + 8));
            Release(buffer);
        }
        return hr;
    }

    public static void DrawXFile(CXFile* xFile)
    {
        byte* p = (byte*)xFile;
        DrawSubsets(*(ID3DXMesh**)p, *(byte**)(p + 4), *(IDirect3DTexture9***)(p + 8), *(uint*)(p + 12));
    }

    public static void ReleaseXFile(CXFile* xFile)
    {
        byte* p = (byte*)xFile;
        // Releases one texture per material before the mesh and the arrays.
        for (uint i = 0; i < *(uint*)(p + 12); i++)
        {
            Release((*(IDirect3DTexture9***)(p + 8))[i]);
        }
        Release(*(void**)p);
        delete(*(void**)(p + 4));
        delete(*(void**)(p + 8));
        InitXFile(xFile);
    }
}
