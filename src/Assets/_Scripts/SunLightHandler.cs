/*
 * Publishes this light's direction and three sunset tints as global shader values every frame in
 * LateUpdate.
 */
using UnityEngine;

public class SunLightHandler : MonoBehaviour
{
    public Color sunsetColor0 = Color.white;
    public Color sunsetColor1 = Color.white;
    public Color sunsetColor2 = Color.white;
    public float useSunsetColor = 1f;

    void LateUpdate()
    {
        // The negated forward points toward the light; w = 0 marks it as a direction.
        var dir = -transform.forward;
        Shader.SetGlobalVector("_Global_SunDir", new Vector4(dir.x, dir.y, dir.z, 0));
        // A useSunsetColor of 0 gives white and 1 gives the full tint.
        Shader.SetGlobalColor("_Global_SunsetColor0", Color.Lerp(Color.white, sunsetColor0, useSunsetColor));
        Shader.SetGlobalColor("_Global_SunsetColor1", Color.Lerp(Color.white, sunsetColor1, useSunsetColor));
        Shader.SetGlobalColor("_Global_SunsetColor2", Color.Lerp(Color.white, sunsetColor2, useSunsetColor));
    }
}
