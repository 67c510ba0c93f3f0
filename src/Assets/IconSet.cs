/*
 * Builds one shared icon atlas for items, recipes and techs, plus GPU lookup tables that map each
 * prototype ID to an atlas cell. Create does its work once, until Destroy clears loaded. It packs
 * each distinct sprite into an 80-pixel cell of a 2000-pixel texture and fills a per-type index
 * array and buffer. It then reads per-icon description floats from a resource into a table laid
 * out by atlas index. SetShaderVars publishes the texture and buffers as global shader properties,
 * and Destroy releases them and unbinds those globals.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class IconSet
{
    /// <summary>
    /// Keeps Create from rebuilding and Destroy from releasing what was never created.
    /// </summary>
    public bool loaded;

    public Texture2D texture;

    /// <summary>
    /// Indexed by prototype ID, so every ID must be below 12000. The value 0 means no icon, because
    /// atlas indices start at 1.
    /// </summary>
    public uint[] itemIconIndex;

    public uint[] recipeIconIndex;

    public uint[] techIconIndex;

    public float[] itemDescArr;

    public ComputeBuffer itemIconIndexBuffer;

    public ComputeBuffer recipeIconIndexBuffer;

    public ComputeBuffer techIconIndexBuffer;

    public ComputeBuffer itemIconDescBuffer;

    /// <summary>
    /// Lets every prototype that uses the same sprite share one atlas cell, across items, recipes
    /// and techs.
    /// </summary>
    public Dictionary<Sprite, uint> spriteIndexMap;

    public const int kIconSize = 80;

    public const int kIconCountPerAxis = 25;

    /// <summary>
    /// 2000 / 80 = 25 cells per axis, 625 cells in all; index 0 is never assigned, which leaves 624
    /// usable cells.
    /// </summary>
    public const int kTextureSize = 2000;

    public static string iconDescPath = "Icons/icondesc";

    public void Create()
    {
        if (!this.loaded)
        {
            HighStopwatch highStopwatch = new HighStopwatch();
            highStopwatch.Begin();
            this.texture = new Texture2D(2000, 2000, TextureFormat.ARGB32, true);
            this.itemIconIndex = new uint[12000];
            this.recipeIconIndex = new uint[12000];
            this.techIconIndex = new uint[12000];
            // 25000 = 625 atlas cells times 40 floats per icon description.
            this.itemDescArr = new float[25000];
            this.itemIconIndexBuffer = new ComputeBuffer(12000, 4, ComputeBufferType.Default);
            this.recipeIconIndexBuffer = new ComputeBuffer(12000, 4, ComputeBufferType.Default);
            this.techIconIndexBuffer = new ComputeBuffer(12000, 4, ComputeBufferType.Default);
            this.itemIconDescBuffer = new ComputeBuffer(25000, 4, ComputeBufferType.Default);
            this.spriteIndexMap = new Dictionary<Sprite, uint>();
            // A default Color is transparent black, so every cell starts cleared before any icons
            // are copied in.
            Color[] pixels = new Color[4000000];
            this.texture.SetPixels(pixels);
            this.texture.Apply();
            pixels = null;
            // Counts assigned cells. All three loops share it, so items, recipes and techs never
            // get the same new cell.
            uint num = 0u;
            ItemProto[] dataArray = LDB.items.dataArray;
            for (int i = 0; i < dataArray.Length; i++)
            {
                uint num2 = 0u;
                Sprite key = dataArray[i].iconSprite;
                if (key != null)
                {
                    if (this.spriteIndexMap.ContainsKey(key))
                    {
                        num2 = this.spriteIndexMap[key];
                    }
                    else
                    {
                        // Pre-incrementing gives the first new sprite index 1, which keeps 0 free
                        // as the no-icon value.
                        num2 = (num += 1u);
                        // Sprites past cell 624 get index 0 and are not copied. The sprite is
                        // still mapped to 0, so later prototypes using it reuse 0 without another
                        // warning.
                        if (num2 >= 625)
                        {
                            num2 = 0u;
                            Debug.LogWarning("图标图集空间不足！");
                        }
                        else
                        {
                            // Index 27 lands in column 27 % 25 = 2 and row 27 / 25 = 1, so it is
                            // copied to pixel offset (160, 80).
                            int num3 = (int)(num2 % 25);
                            int num4 = (int)(num2 / 25);
                            // Copies an 80 by 80 block from mip 0 at the sprite texture's origin,
                            // so each source texture must be at least 80 pixels on each side and
                            // copy-compatible in format.
                            Graphics.CopyTexture(dataArray[i].iconSprite.texture, 0, 0, 0, 0, 80, 80, this.texture, 0, 0, num3 * 80, num4 * 80);
                        }
                        this.spriteIndexMap[key] = num2;
                    }
                }
                this.itemIconIndex[dataArray[i].ID] = num2;
            }
            this.itemIconIndexBuffer.SetData(this.itemIconIndex);
            RecipeProto[] dataArray2 = LDB.recipes.dataArray;
            for (int j = 0; j < dataArray2.Length; j++)
            {
                uint num5 = 0u;
                Sprite key2 = dataArray2[j].iconSprite;
                if (key2 != null)
                {
                    if (this.spriteIndexMap.ContainsKey(key2))
                    {
                        num5 = this.spriteIndexMap[key2];
                    }
                    else
                    {
                        // Same allocation as in the item loop, continuing the shared counter.
                        num5 = (num += 1u);
                        if (num5 >= 625)
                        {
                            num5 = 0u;
                            Debug.LogWarning("图标图集空间不足！");
                        }
                        else
                        {
                            int num6 = (int)(num5 % 25);
                            int num7 = (int)(num5 / 25);
                            Graphics.CopyTexture(dataArray2[j].iconSprite.texture, 0, 0, 0, 0, 80, 80, this.texture, 0, 0, num6 * 80, num7 * 80);
                        }
                        this.spriteIndexMap[key2] = num5;
                    }
                }
                this.recipeIconIndex[dataArray2[j].ID] = num5;
            }
            this.recipeIconIndexBuffer.SetData(this.recipeIconIndex);
            TechProto[] dataArray3 = LDB.techs.dataArray;
            for (int k = 0; k < dataArray3.Length; k++)
            {
                uint num8 = 0u;
                Sprite key3 = dataArray3[k].iconSprite;
                if (key3 != null)
                {
                    if (this.spriteIndexMap.ContainsKey(key3))
                    {
                        num8 = this.spriteIndexMap[key3];
                    }
                    else
                    {
                        num8 = (num += 1u);
                        if (num8 >= 625)
                        {
                            num8 = 0u;
                            Debug.LogWarning("图标图集空间不足！");
                        }
                        else
                        {
                            int num9 = (int)(num8 % 25);
                            int num10 = (int)(num8 / 25);
                            Graphics.CopyTexture(dataArray3[k].iconSprite.texture, 0, 0, 0, 0, 80, 80, this.texture, 0, 0, num9 * 80, num10 * 80);
                        }
                        this.spriteIndexMap[key3] = num8;
                    }
                }
                this.techIconIndex[dataArray3[k].ID] = num8;
            }
            this.techIconIndexBuffer.SetData(this.techIconIndex);
            this.texture.Apply(updateMipmaps: true);
            System.Array.Clear(this.itemDescArr, 0, this.itemDescArr.Length);
            TextAsset textAsset = Resources.Load<TextAsset>(IconSet.iconDescPath);
            if (textAsset != null)
            {
                using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
                {
                    using (BinaryReader binaryReader = new BinaryReader(memoryStream))
                    {
                        // In the header, the first int is skipped and the second is the entry
                        // count.
                        binaryReader.ReadInt32();
                        int num11 = binaryReader.ReadInt32();
                        for (int l = 0; l < num11; l++)
                        {
                            // Each entry holds a skipped int, an item ID and 40 floats. All 40
                            // floats are always read to keep the stream aligned, even when the ID
                            // has no icon.
                            binaryReader.ReadInt32();
                            int num12 = binaryReader.ReadInt32();
                            // IDs outside 1 through 11999 map to index 0, and index 0 turns off
                            // the writes below.
                            uint num13 = (num12 >= 12000 || num12 <= 0) ? 0u : this.itemIconIndex[num12];
                            for (int m = 0; m < 40; m++)
                            {
                                float num14 = binaryReader.ReadSingle();
                                if (num13 > 0)
                                {
                                    // Atlas index 3 puts its floats at 120 through 159; the
                                    // largest index, 624, ends at 24999, the last slot.
                                    this.itemDescArr[num13 * 40 + m] = num14;
                                }
                            }
                        }
                    }
                }
            }
            this.itemIconDescBuffer.SetData(this.itemDescArr);
            this.loaded = true;
            Debug.Log($"Icon set generated. Time cost: {highStopwatch.duration:0.000} s");
        }
    }

    public void SetShaderVars()
    {
        // Needs Create to have run; before that these fields are null.
        Shader.SetGlobalTexture("_Global_IconTex", this.texture);
        Shader.SetGlobalBuffer("_Global_ItemIconIndexBuffer", this.itemIconIndexBuffer);
        Shader.SetGlobalBuffer("_Global_RecipeIconIndexBuffer", this.recipeIconIndexBuffer);
        Shader.SetGlobalBuffer("_Global_TechIconIndexBuffer", this.techIconIndexBuffer);
        Shader.SetGlobalBuffer("_Global_ItemDescBuffer", this.itemIconDescBuffer);
    }

    public void Destroy()
    {
        if (this.loaded)
        {
            Object.Destroy(this.texture);
            this.itemIconIndexBuffer.Release();
            this.recipeIconIndexBuffer.Release();
            this.techIconIndexBuffer.Release();
            this.itemIconDescBuffer.Release();
            this.spriteIndexMap.Clear();
            this.texture = null;
            this.itemIconIndex = null;
            this.recipeIconIndex = null;
            this.techIconIndex = null;
            this.itemDescArr = null;
            this.itemIconIndexBuffer = null;
            this.recipeIconIndexBuffer = null;
            this.techIconIndexBuffer = null;
            this.itemIconDescBuffer = null;
            this.spriteIndexMap = null;
            this.loaded = false;
            // The globals are cleared after release so that shaders stop referencing the freed
            // texture and buffers.
            Shader.SetGlobalTexture("_Global_IconTex", null);
            Shader.SetGlobalBuffer("_Global_ItemIconIndexBuffer", null);
            Shader.SetGlobalBuffer("_Global_RecipeIconIndexBuffer", null);
            Shader.SetGlobalBuffer("_Global_TechIconIndexBuffer", null);
            Shader.SetGlobalBuffer("_Global_ItemDescBuffer", null);
        }
    }
}
