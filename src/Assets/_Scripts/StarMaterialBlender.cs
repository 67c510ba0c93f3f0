/*
 * Builds a fresh material copy for a star. Neutron stars, white dwarfs and black holes get a copy
 * of their single material. Main-sequence and giant stars blend two neighbouring entries of a
 * table keyed by colorParam, chosen by star.classFactor. A special type whose material is missing,
 * or a giant with an empty table, falls back to the main-sequence table, and each call returns a
 * new instance.
 */
using UnityEngine;

public class StarMaterialBlender : MonoBehaviour
{
    public StarMaterialBlender.SpectMaterial[] mainMaterials;
    public StarMaterialBlender.SpectMaterial[] giantMaterials;
    public Material neuMaterial;
    public Material wdrMaterial;
    public Material blhMaterial;
    public string[] floatPropNames;
    public string[] colorPropNames;


    public Material GetInstMaterial(StarData star)
    {
        EStarType type = star.type;
        if (type == EStarType.GiantStar && (this.giantMaterials == null || this.giantMaterials.Length == 0))
        {
            type = EStarType.MainSeqStar;
        }
        if (type == EStarType.NeutronStar && neuMaterial == null)
        {
            type = EStarType.MainSeqStar;
        }
        if (type == EStarType.WhiteDwarf && wdrMaterial == null)
        {
            type = EStarType.MainSeqStar;
        }
        if (type == EStarType.BlackHole && blhMaterial == null)
        {
            type = EStarType.MainSeqStar;
        }
        if (type == EStarType.NeutronStar)
        {
            return Instantiate(neuMaterial);
        }
        if (type == EStarType.WhiteDwarf)
        {
            return Instantiate(wdrMaterial);
        }
        if (type == EStarType.BlackHole)
        {
            return Instantiate(blhMaterial);
        }
        StarMaterialBlender.SpectMaterial[] array;
        if (type == EStarType.GiantStar)
        {
            array = this.giantMaterials;
        }
        else
        {
            array = this.mainMaterials;
        }
        if (array == null)
        {
            return null;
        }
        if (array.Length < 1)
        {
            return null;
        }
        Material mat1 = null;
        Material mat2 = null;
        float t = 0f;
        // The bracket search expects colorParam to ascend, and later matches overwrite earlier
        // ones. With params 0, 1 and 2, a classFactor of 1 ends with k = 1 and t = 0, while 1.5
        // gives t = 0.5.
        for (int k = 0; k < array.Length - 1; k++)
        {
            if (star.classFactor >= array[k].colorParam && star.classFactor <= array[k + 1].colorParam)
            {
                mat1 = array[k].material;
                mat2 = array[k + 1].material;
                t = Mathf.InverseLerp(array[k].colorParam, array[k + 1].colorParam, star.classFactor);
            }
        }
        // Outside the table's range mat2 stays null, so the end material is copied unblended. On
        // an exact end value, the pair from the loop blends fully to that end.
        if (star.classFactor <= array[0].colorParam)
        {
            mat1 = array[0].material;
        }
        if (star.classFactor >= array[array.Length - 1].colorParam)
        {
            mat1 = array[array.Length - 1].material;
        }
        if (mat1 == null)
        {
            return null;
        }
        if (mat2 == null)
        {
            return Instantiate(mat1);
        }
        // The copy starts from mat1, so the shader, textures and any unlisted properties come from
        // mat1; only the named float and colour properties are interpolated.
        Material result = Instantiate(mat1);
        if (floatPropNames != null)
        {
            foreach (string propName in floatPropNames)
            {
                result.SetFloat(propName, Mathf.Lerp(mat1.GetFloat(propName), mat2.GetFloat(propName), t));
            }
        }
        if (colorPropNames != null)
        {
            foreach (string propName in colorPropNames)
            {
                result.SetColor(propName, Color.Lerp(mat1.GetColor(propName), mat2.GetColor(propName), t));
            }
        }
        return result;
    }

    [System.Serializable]
    public struct SpectMaterial
    {
        public float colorParam;
        public Material material;
    }
}
