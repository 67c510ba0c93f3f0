/*
 * Projects a curved canvas onto a sphere around this object and lets the user paint three
 * per-pixel control textures (mask, level and distort) on it with a textured mouse brush. The
 * material combines these with a base texture. Awake builds the materials, the two grid meshes and
 * a child object that holds the renderer and colliders. Start allocates the textures only if
 * Import has not already done so. Each Update rebuilds vertices when fov or distance change,
 * pushes the settings into the material and runs Compose. Compose reads keyboard and mouse input,
 * raycasts the cursor onto the wider mesh and calls DrawOnce, which edits float arrays and
 * re-uploads the affected texture. Export and Import write and read the same fields, in the same
 * order, to and from a binary stream.
 */
using System;
using System.IO;
using UnityEngine;

namespace UniverseBox
{
    /// <summary>
    /// Each painted texture keeps a CPU copy in a Color array, so strokes can read, blend and write
    /// pixels without reading back from the GPU.
    /// </summary>
    public class ComposeLayer : MonoBehaviour
    {
        /// <summary>
        /// The integer value packs two blend factors: Update sends value / 100 as _SrcBlend and
        /// value % 100 as _DstBlend. For example, a value of 105 yields source 1 and destination 5.
        /// </summary>
        public EBlendMode blendMode = EBlendMode.Additive;
        public float multiplier = 1f;
        [ColorUsage(true, true)]
        public Color tintColor = Color.white;
        /// <summary>
        /// Angular span of the canvas in degrees, measured edge to edge through its centre. Update
        /// and InitObjects clamp it to 1..120.
        /// </summary>
        public float fov = 90f;
        /// <summary>
        /// Radius of the sphere that every vertex is pushed onto. Raycasts use twice this value as
        /// their reach.
        /// </summary>
        public float distance = 2000f;
        public Shader layerShader;
        public Shader brushShader;

        [HeaderAttribute("Canvas Texture Settings")]
        public int textureSize = 512;
        [ColorUsage(true, true)]
        public Color startColor = Color.clear;
        /// <summary>
        /// The app* fields hold the start settings that the current buffers were built with. Export
        /// writes these rather than the inspector values, so the pixel count it writes always
        /// matches the arrays.
        /// </summary>
        private Color appStartColor = Color.clear;
        /// <summary>
        /// Blends the level fill from (0.5, 0.5) at 0 to (0, 1) at 1 in the red and green channels.
        /// </summary>
        public float startLevel;

        [HideInInspector]
        public UniverseComposer composer;

        [HeaderAttribute("Basic Settings")]
        public Texture2D baseTexture;
        public int sortingOrder;
        public bool resetTextures;

        private int appTextureSize;
        private float appStartLevel;

        [HeaderAttribute("Compose")]
        public bool isComposing;
        public bool locked;
        public Texture2D brushTex;
        public Vector2 brushSize = new Vector2(0.1f, 0.1f);
        public float brushRotation;
        public float brushOpacity = 0.1f;
        public EPaintTarget brushPaintTarget;
        public EPaintMode brushPaintMode;
        [ColorUsage(true, true)]
        public Color brushColor = Color.black;
        /// <summary>
        /// A value above zero paints level toward (0, 1); any other value paints toward (0.5, 0.5).
        /// </summary>
        public float levelDirection = -1f;
        /// <summary>
        /// Amount added to the distort red channel as the target for each stroke frame.
        /// </summary>
        public float distortAmount = 1f;
        public bool erase;

        /// <summary>
        /// Current positions in the composer's base and brush texture lists, which PageUp and
        /// PageDown step through.
        /// </summary>
        private int baseTexIndex = 0;
        private int brushTexIndex = 0;
        /// <summary>
        /// All three painted textures share one size, so DrawOnce can take its pixel bounds from
        /// maskTex for any target.
        /// </summary>
        private Texture2D maskTex;
        private Texture2D levelTex;
        private Texture2D distortTex;
        private Color[] maskColors;
        private Color[] levelColors;
        private Color[] distortColors;
        private MeshFilter mf;
        private MeshRenderer mr;
        private MeshCollider mc;
        /// <summary>
        /// Second collider on the wider mesh. Compose raycasts only against this one, so the cursor
        /// still yields UVs slightly outside 0..1 beyond the visible edge.
        /// </summary>
        private MeshCollider mcx;
        private Mesh mesh;
        private Mesh meshx;
        /// <summary>
        /// The grid is 33 x 33 vertices, forming 32 x 32 quads, 2048 triangles and 6144 indices.
        /// </summary>
        private const int kSegment = 32;
        private const int kVertexCount = (kSegment + 1) * (kSegment + 1);
        private const int kFaceCount = kSegment * kSegment * 2;
        private const int kIndexCount = kFaceCount * 3;
        private Vector3[] verts;
        private Vector2[] uvs;
        private int[] indices;
        private Vector3[] vertsx;
        private Vector2[] uvsx;
        private Material material;
        private Material brushMaterial;
        /// <summary>
        /// The fov and distance used by the last CalcVerts, compared in Update to detect changes.
        /// </summary>
        private float display_fov;
        private float display_distance;

        private void Awake()
        {
            // Builds the materials and meshes only. Textures are left for Start, so an Import that
            // runs in between can size them itself.
            InitObjects(false);
        }

        private void Start()
        {
            // A texture already exists when Import ran after Awake; resetting here would wipe the
            // imported pixels.
            if (maskTex == null)
            {
                ResetTextures();
            }
        }

        private void OnDestroy()
        {
            DestroyObjects();
        }

        private void Update()
        {
            // clamp fov
            fov = Mathf.Clamp(fov, 1f, 120f);
            // recalc mesh
            if (display_fov != fov || display_distance != distance)
            {
                // The vertex arrays are refilled in place. UVs and indices stay valid because the
                // grid layout never changes.
                CalcVerts();
                mesh.vertices = verts;
                meshx.vertices = vertsx;
                // Clearing and then reassigning the shared mesh makes each collider rebuild from
                // the moved vertices.
                mc.sharedMesh = null;
                mc.sharedMesh = mesh;
                mcx.sharedMesh = null;
                mcx.sharedMesh = meshx;
            }
            // settings
            mr.sortingOrder = sortingOrder;
            material.SetTexture("_MainTex", baseTexture);
            material.SetTexture("_MaskTex", maskTex);
            material.SetTexture("_LevelTex", levelTex);
            material.SetTexture("_DistortTex", distortTex);
            material.SetFloat("_Multiplier", multiplier);
            material.SetColor("_TintColor", tintColor);
            // Integer division extracts the hundreds part; see the comment on blendMode.
            material.SetFloat("_SrcBlend", (float)((int)blendMode / 100));
            material.SetFloat("_DstBlend", (float)blendMode % 100);
            // reset textures
            if (resetTextures)
            {
                // Cleared first so that ticking the inspector box triggers one reset only.
                resetTextures = false;
                ResetTextures();
            }
            // compose
            Compose();
        }

        /// <summary>
        /// Runs every frame. The brush material's _Multiplier acts as a show/hide switch for the
        /// brush outline, and all key handling is skipped unless isComposing is set.
        /// </summary>
        private void Compose()
        {
            brushMaterial.SetFloat("_Multiplier", isComposing ? 1f : 0f);
            brushMaterial.SetFloat("_Rotation", brushRotation);
            brushMaterial.SetTexture("_MainTex", brushTex);
            // Keeps each brush axis within 0.001..0.6 of the canvas UV width before it is used or
            // sent to the shader.
            if (brushSize.x < 1f / 1000f) brushSize.x = 1f / 1000f;
            if (brushSize.y < 1f / 1000f) brushSize.y = 1f / 1000f;
            if (brushSize.x > 0.6f) brushSize.x = 0.6f;
            if (brushSize.y > 0.6f) brushSize.y = 0.6f;
            if (isComposing)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                // The hit's textureCoord comes from the wider mesh, whose UVs line up with the
                // visible mesh, so it can be used directly as a canvas UV.
                if (mcx.Raycast(ray, out hitInfo, distance * 2f))
                {
                    Vector2 uv = hitInfo.textureCoord;
                    // The preview shader receives the UV centre in xy and the brush size in zw.
                    Vector4 uv4 = new Vector4(uv.x, uv.y, brushSize.x, brushSize.y);
                    brushMaterial.SetVector("_Rect", uv4);
                    if (Input.GetMouseButton(0))
                    {
                        // Paints on every frame the left button is held, not only on the press.
                        DrawOnce(uv);
                    }
                }
                else
                {
                    // A zero rect collapses the preview when the cursor is off the canvas.
                    brushMaterial.SetVector("_Rect", Vector4.zero);
                }
                // https://docs.unity3d.com/Manual/class-InputManager.html
                // switch brushes
                if (composer.brushTextures != null && composer.brushTextures.Length > 0)
                {
                    // Cycles with wraparound: stepping back from index 0 lands on the last
                    // texture. These checks ignore RightControl, so Ctrl+PageUp also changes the
                    // brush.
                    if (Input.GetKeyDown(KeyCode.PageUp))
                    {
                        brushTexIndex--;
                        if (brushTexIndex == -1) brushTexIndex += composer.brushTextures.Length;
                        brushTex = composer.brushTextures[brushTexIndex];
                    }
                    if (Input.GetKeyDown(KeyCode.PageDown))
                    {
                        brushTexIndex++;
                        if (brushTexIndex == composer.brushTextures.Length) brushTexIndex -= composer.brushTextures.Length;
                        brushTex = composer.brushTextures[brushTexIndex];
                    }
                }
                // switch base textures
                if (composer.baseTextures != null && composer.baseTextures.Length > 0)
                {
                    // RightControl plus PageUp or PageDown steps through base textures, using the
                    // same wraparound as the brush list.
                    if (Input.GetKey(KeyCode.RightControl) && Input.GetKeyDown(KeyCode.PageUp))
                    {
                        baseTexIndex--;
                        if (baseTexIndex == -1) baseTexIndex += composer.baseTextures.Length;
                        baseTexture = composer.baseTextures[baseTexIndex];
                    }
                    if (Input.GetKey(KeyCode.RightControl) && Input.GetKeyDown(KeyCode.PageDown))
                    {
                        baseTexIndex++;
                        if (baseTexIndex == composer.baseTextures.Length) baseTexIndex -= composer.baseTextures.Length;
                        baseTexture = composer.baseTextures[baseTexIndex];
                    }
                }
                // mouse wheel - resize brush
                float mouseWheel = VFInput.mouseWheel;
                if (Input.GetKey(KeyCode.LeftShift) && mouseWheel != 0f)
                {
                    // Each wheel notch doubles or halves the size. For example, a wheel value of 1
                    // gives a factor of 2, and -1 gives 0.5.
                    float zoomFactor = Mathf.Pow(2f, mouseWheel);
                    if (zoomFactor > 1f)
                    {
                        // Growth may overshoot past 0.6; the clamp at the start of the next
                        // Compose pulls it back.
                        if (brushSize.x < 0.7f)
                        {
                            brushSize *= zoomFactor;
                        }
                    }
                    else
                    {
                        if (brushSize.y > 0.01f)
                        {
                            brushSize *= zoomFactor;
                        }
                    }
                }
                // RightShift with the wheel scales only the width, which changes the brush's
                // aspect ratio.
                if (Input.GetKey(KeyCode.RightShift) && mouseWheel != 0f)
                {
                    float zoomFactor = Mathf.Pow(2f, mouseWheel);
                    if (zoomFactor > 1f)
                    {
                        if (brushSize.x < 0.7f)
                        {
                            brushSize.x *= zoomFactor;
                        }
                    }
                    else
                    {
                        if (brushSize.x > 0.01f)
                        {
                            brushSize.x *= zoomFactor;
                        }
                    }
                }
                // r key - rotate brush
                if (Input.GetKey(KeyCode.R))
                {
                    float dir = (Input.GetKey(KeyCode.LeftShift) ? -1f : 1f);
                    // Turns at 90 degrees per second while R is held; holding LeftShift reverses
                    // the direction.
                    brushRotation += dir * Time.deltaTime * 90f;
                }
                // s key - make brush square
                if (Input.GetKeyDown(KeyCode.S))
                {
                    // Uses the geometric mean so the area stays the same. For example, a 0.2 x
                    // 0.05 brush becomes 0.1 x 0.1.
                    brushSize.y = Mathf.Sqrt(brushSize.x * brushSize.y);
                    brushSize.x = brushSize.y;
                }
                // adjusting brush color
                if (brushPaintTarget == EPaintTarget.Main)
                {
                    // with p key pressed - sample target from screen
                    if (Input.GetKey(KeyCode.P))
                    {
                        // Only the sampled RGB is copied; the brush keeps its current alpha.
                        Color32 c32 = WinAPI.GDI.GetColorFromCursor();
                        Color c = c32;
                        brushColor.r = c.r;
                        brushColor.g = c.g;
                        brushColor.b = c.b;
                    }
                    // 1-9,0 keys - change alpha
                    if (Input.GetKey(KeyCode.Alpha1)) brushColor.a = 0.1f;
                    if (Input.GetKey(KeyCode.Alpha2)) brushColor.a = 0.2f;
                    if (Input.GetKey(KeyCode.Alpha3)) brushColor.a = 0.3f;
                    if (Input.GetKey(KeyCode.Alpha4)) brushColor.a = 0.4f;
                    if (Input.GetKey(KeyCode.Alpha5)) brushColor.a = 0.5f;
                    if (Input.GetKey(KeyCode.Alpha6)) brushColor.a = 0.6f;
                    if (Input.GetKey(KeyCode.Alpha7)) brushColor.a = 0.7f;
                    if (Input.GetKey(KeyCode.Alpha8)) brushColor.a = 0.8f;
                    if (Input.GetKey(KeyCode.Alpha9)) brushColor.a = 0.9f;
                    if (Input.GetKey(KeyCode.Alpha0)) brushColor.a = 1f;
                    // -,= keys brightness
                    if (Input.GetKeyDown(KeyCode.Minus))
                    {
                        // Scales RGB by a factor of 1.1 per key press. Repeated presses of = can
                        // push channels above 1, because brushColor is an HDR colour.
                        brushColor.r /= 1.1f;
                        brushColor.g /= 1.1f;
                        brushColor.b /= 1.1f;
                    }
                    if (Input.GetKeyDown(KeyCode.Equals))
                    {
                        brushColor.r *= 1.1f;
                        brushColor.g *= 1.1f;
                        brushColor.b *= 1.1f;
                    }
                }
                else if (brushPaintTarget == EPaintTarget.Level)
                {
                    // -,= keys - switch direction
                    if (Input.GetKeyDown(KeyCode.Minus))
                    {
                        // On the level target, the same keys instead pick which end of the level
                        // range the brush paints toward.
                        levelDirection = -1f;
                    }
                    if (Input.GetKeyDown(KeyCode.Equals))
                    {
                        levelDirection = 1f;
                    }
                }
                // Q, W and E select which of the three textures DrawOnce edits.
                if (Input.GetKeyDown(KeyCode.Q)) // paint main
                {
                    brushPaintTarget = EPaintTarget.Main;
                }
                if (Input.GetKeyDown(KeyCode.W)) // paint level
                {
                    brushPaintTarget = EPaintTarget.Level;
                }
                if (Input.GetKeyDown(KeyCode.E)) // paint distort
                {
                    brushPaintTarget = EPaintTarget.Distort;
                }
            }
        }

        /// <summary>
        /// Shows a swatch of the current brush colour, or a grey level indicator, in the top-left
        /// corner while composing.
        /// </summary>
        private void OnGUI()
        {
            if (isComposing)
            {
                if (brushPaintTarget == EPaintTarget.Main)
                {
                    DrawColorGUI(new Rect(10f, 10f, 50f, 30f), brushColor);
                }
                else if (brushPaintTarget == EPaintTarget.Level)
                {
                    // A direction of -1 gives 0.5 grey and +1 gives white. Alpha scales too, so
                    // the alpha bar shows half or full width.
                    DrawColorGUI(new Rect(10f, 10f, 50f, 30f), Color.white * (levelDirection * 0.25f + 0.75f));
                }
            }
        }

        /// <summary>
        /// Draws a 50 x 30 swatch: the colour fills the top area, and a 4-pixel bar along the
        /// bottom shows alpha as a white fill over black.
        /// </summary>
        private void DrawColorGUI(Rect rect, Color color)
        {
            float brightness = 1f;
            // Finds the strictly largest channel. When two channels tie for the maximum,
            // brightness stays at 1 and no normalisation happens.
            if (color.r > color.g && color.r > color.b)
            {
                brightness = color.r;
            }
            else if (color.g > color.r && color.g > color.b)
            {
                brightness = color.g;
            }
            else if (color.b > color.r && color.b > color.g)
            {
                brightness = color.b;
            }
            // HDR colours are divided down so the swatch can display them. For example, (2, 1,
            // 0.5) is drawn as (1, 0.5, 0.25) with a "2x" label.
            if (brightness < 1f) brightness = 1f;
            else
            {
                color.r /= brightness;
                color.g /= brightness;
                color.b /= brightness;
            }
            GUI.BeginGroup(rect);
            Color opaqueColor = color;
            opaqueColor.a = 1f;
            GUI.color = opaqueColor;
            GUI.DrawTexture(new Rect(0f, 0f, rect.width, rect.height - 4f), Texture2D.whiteTexture);
            GUI.color = Color.black;
            GUI.DrawTexture(new Rect(0f, rect.height - 4f, rect.width, 4f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(0f, rect.height - 4f, Mathf.Round(rect.width * color.a), 4f), Texture2D.whiteTexture);
            if (brightness > 1f)
            {
                GUI.Label(new Rect(5f, 5f, 40f, 20f), brightness.ToString("0.##") + "x");
            }
            GUI.EndGroup();
        }

        /// <summary>
        /// Applies one frame of brush strength to the selected buffer at UV centre `center`. For
        /// each covered pixel it computes a target colour and moves the pixel toward it, then
        /// uploads the whole buffer.
        /// </summary>
        private void DrawOnce(Vector2 center)
        {
            // color buffer
            Color[] colorBuffer = null;
            Texture2D resultTexture = null;
            if (brushPaintTarget == EPaintTarget.Main)
            {
                colorBuffer = maskColors;
                resultTexture = maskTex;
            }
            else if (brushPaintTarget == EPaintTarget.Level)
            {
                colorBuffer = levelColors;
                resultTexture = levelTex;
            }
            else if (brushPaintTarget == EPaintTarget.Distort)
            {
                colorBuffer = distortColors;
                resultTexture = distortTex;
            }
            else
            {
                return;
            }
            // Half the diagonal bounds the brush for any rotation. For example, a 0.1 x 0.1 brush
            // reaches up to about 0.0707 from its centre.
            float maxSize = brushSize.magnitude * 0.5f;
            // Clamping to width - 0.1 before flooring keeps every pixel index between 0 and width
            // - 1.
            int leftPixel = Mathf.FloorToInt(Mathf.Clamp((center.x - maxSize) * maskTex.width, 0f, maskTex.width - 0.1f));
            int rightPixel = Mathf.FloorToInt(Mathf.Clamp((center.x + maxSize) * maskTex.width, 0f, maskTex.width - 0.1f));
            int bottomPixel = Mathf.FloorToInt(Mathf.Clamp((center.y - maxSize) * maskTex.height, 0f, maskTex.height - 0.1f));
            int topPixel = Mathf.FloorToInt(Mathf.Clamp((center.y + maxSize) * maskTex.height, 0f, maskTex.height - 0.1f));
            // One texel step is used for both axes, which holds because ResetTextures always
            // builds square textures.
            float texelSize = resultTexture.texelSize.x;
            int width = resultTexture.width;
            Vector2 pVector;
            Vector2 pLocalRotateVector;
            Vector2 pLocalVector;
            float angle = brushRotation * Mathf.Deg2Rad;
            float s = Mathf.Sin(angle);
            float c = Mathf.Cos(angle);
            Vector4 brushColorV4 = new Vector4(brushColor.r, brushColor.g, brushColor.b, brushColor.a);
            Vector4 fromColorV4 = Vector4.zero;
            Vector4 toColorV4 = Vector4.zero;
            Vector4 resultColorV4 = Vector4.zero;
            // This is the same level fill that ResetTextures uses, and it is the level target when
            // erasing.
            Vector4 startColorLevelV4 = new Vector4(Mathf.Lerp(0.5f, 0f, startLevel), Mathf.Lerp(0.5f, 1f, startLevel), 0f, 1f);
            // Scaling by frame time makes the paint rate per second roughly independent of frame
            // rate.
            float deltaTime = Time.deltaTime; // allow drawing quickly
            for (int j = bottomPixel; j <= topPixel; j++)
            {
                for (int i = leftPixel; i < rightPixel; i++)
                {
                    // get position
                    pVector.x = i * texelSize - center.x;
                    pVector.y = j * texelSize - center.y;
                    // rotate
                    pLocalRotateVector.x = pVector.x * c + pVector.y * -s;
                    pLocalRotateVector.y = pVector.x * s + pVector.y * c;
                    // get brush texture coord
                    pLocalVector.x = pLocalRotateVector.x / brushSize.x + 0.5f;
                    pLocalVector.y = pLocalRotateVector.y / brushSize.y + 0.5f;
                    if (pLocalVector.x < 0f || pLocalVector.x > 1f || pLocalVector.y < 0f || pLocalVector.y > 1f) continue;
                    // brush opacity
                    Color brushC = brushTex.GetPixelBilinear(pLocalVector.x, pLocalVector.y);
                    float bo = brushC.r * brushOpacity;
                    if (bo <= 0f) continue;
                    // from and to color
                    int pixelIndex = i + j * width;
                    toColorV4.x = colorBuffer[pixelIndex].r;
                    toColorV4.y = colorBuffer[pixelIndex].g;
                    toColorV4.z = colorBuffer[pixelIndex].b;
                    toColorV4.w = colorBuffer[pixelIndex].a;
                    // toColor is the current pixel. fromColor is the colour it should reach,
                    // computed from the paint mode or the erase state.
                    if (brushPaintTarget == EPaintTarget.Main)
                    {
                        // erase
                        if (erase)
                        {
                            fromColorV4.x = startColor.r;
                            fromColorV4.y = startColor.g;
                            fromColorV4.z = startColor.b;
                            fromColorV4.w = startColor.a;
                        }
                        // paint mode
                        else if (brushPaintMode == EPaintMode.Normal)
                        {
                            fromColorV4 = brushColorV4;
                        }
                        else if (brushPaintMode == EPaintMode.Lighten)
                        {
                            fromColorV4.x = brushColorV4.x > toColorV4.x ? brushColorV4.x : toColorV4.x;
                            fromColorV4.y = brushColorV4.y > toColorV4.y ? brushColorV4.y : toColorV4.y;
                            fromColorV4.z = brushColorV4.z > toColorV4.z ? brushColorV4.z : toColorV4.z;
                            fromColorV4.w = brushColorV4.w > toColorV4.w ? brushColorV4.w : toColorV4.w;
                        }
                        else if (brushPaintMode == EPaintMode.Darken)
                        {
                            fromColorV4.x = brushColorV4.x < toColorV4.x ? brushColorV4.x : toColorV4.x;
                            fromColorV4.y = brushColorV4.y < toColorV4.y ? brushColorV4.y : toColorV4.y;
                            fromColorV4.z = brushColorV4.z < toColorV4.z ? brushColorV4.z : toColorV4.z;
                            fromColorV4.w = brushColorV4.w < toColorV4.w ? brushColorV4.w : toColorV4.w;
                        }
                        else if (brushPaintMode == EPaintMode.Multiply)
                        {
                            fromColorV4.x = toColorV4.x * brushColorV4.x;
                            fromColorV4.y = toColorV4.y * brushColorV4.y;
                            fromColorV4.z = toColorV4.z * brushColorV4.z;
                            fromColorV4.w = toColorV4.w * brushColorV4.w;
                        }
                        else if (brushPaintMode == EPaintMode.Screen)
                        {
                            // Screen clamps both inputs to 0..1, so HDR values above 1 behave as 1
                            // here.
                            fromColorV4.x = 1f - Mathf.Clamp01(1f - toColorV4.x) * Mathf.Clamp01(1f - brushColorV4.x);
                            fromColorV4.y = 1f - Mathf.Clamp01(1f - toColorV4.y) * Mathf.Clamp01(1f - brushColorV4.y);
                            fromColorV4.z = 1f - Mathf.Clamp01(1f - toColorV4.z) * Mathf.Clamp01(1f - brushColorV4.z);
                            fromColorV4.w = 1f - Mathf.Clamp01(1f - toColorV4.w) * Mathf.Clamp01(1f - brushColorV4.w);
                        }
                        else if (brushPaintMode == EPaintMode.Burn)
                        {
                            // The near-zero check avoids dividing by zero. For example, a current
                            // value of 0.8 under brush 0.5 gives 0.8 - 0.2 * 0.5 / 0.5 = 0.6.
                            fromColorV4.x = brushColorV4.x < 0.001f ? 0f : Mathf.Clamp01(toColorV4.x) - Mathf.Clamp01(1f - toColorV4.x) * Mathf.Clamp01(1f - brushColorV4.x) / Mathf.Clamp01(brushColorV4.x);
                            fromColorV4.y = brushColorV4.y < 0.001f ? 0f : Mathf.Clamp01(toColorV4.y) - Mathf.Clamp01(1f - toColorV4.y) * Mathf.Clamp01(1f - brushColorV4.y) / Mathf.Clamp01(brushColorV4.y);
                            fromColorV4.z = brushColorV4.z < 0.001f ? 0f : Mathf.Clamp01(toColorV4.z) - Mathf.Clamp01(1f - toColorV4.z) * Mathf.Clamp01(1f - brushColorV4.z) / Mathf.Clamp01(brushColorV4.z);
                            fromColorV4.w = brushColorV4.w < 0.001f ? 0f : Mathf.Clamp01(toColorV4.w) - Mathf.Clamp01(1f - toColorV4.w) * Mathf.Clamp01(1f - brushColorV4.w) / Mathf.Clamp01(brushColorV4.w);
                        }
                        else if (brushPaintMode == EPaintMode.Dodge)
                        {
                            // The near-one check avoids dividing by zero. For example, a current
                            // value of 0.4 under brush 0.5 gives 0.4 + 0.4 * 0.5 / 0.5 = 0.8.
                            fromColorV4.x = brushColorV4.x > 0.999f ? 1f : Mathf.Clamp01(toColorV4.x) + Mathf.Clamp01(toColorV4.x) * Mathf.Clamp01(brushColorV4.x) / Mathf.Clamp01(1f - brushColorV4.x);
                            fromColorV4.y = brushColorV4.y > 0.999f ? 1f : Mathf.Clamp01(toColorV4.y) + Mathf.Clamp01(toColorV4.y) * Mathf.Clamp01(brushColorV4.y) / Mathf.Clamp01(1f - brushColorV4.y);
                            fromColorV4.z = brushColorV4.z > 0.999f ? 1f : Mathf.Clamp01(toColorV4.z) + Mathf.Clamp01(toColorV4.z) * Mathf.Clamp01(brushColorV4.z) / Mathf.Clamp01(1f - brushColorV4.z);
                            fromColorV4.w = brushColorV4.w > 0.999f ? 1f : Mathf.Clamp01(toColorV4.w) + Mathf.Clamp01(toColorV4.w) * Mathf.Clamp01(brushColorV4.w) / Mathf.Clamp01(1f - brushColorV4.w);
                        }
                        else if (brushPaintMode == EPaintMode.Overlay)
                        {
                            // Dividing by 0.5 doubles the product. For example, a current value of
                            // 0.25 under brush 0.5 gives 0.25, and 0.75 gives 1 - 0.25 * 0.5 / 0.5
                            // = 0.75.
                            fromColorV4.x = toColorV4.x < 0.5f ? Mathf.Clamp01(toColorV4.x) * Mathf.Clamp01(brushColorV4.x) / 0.5f : 1f - Mathf.Clamp01(1f - toColorV4.x) * Mathf.Clamp01(1f - brushColorV4.x) / 0.5f;
                            fromColorV4.y = toColorV4.y < 0.5f ? Mathf.Clamp01(toColorV4.y) * Mathf.Clamp01(brushColorV4.y) / 0.5f : 1f - Mathf.Clamp01(1f - toColorV4.y) * Mathf.Clamp01(1f - brushColorV4.y) / 0.5f;
                            fromColorV4.z = toColorV4.z < 0.5f ? Mathf.Clamp01(toColorV4.z) * Mathf.Clamp01(brushColorV4.z) / 0.5f : 1f - Mathf.Clamp01(1f - toColorV4.z) * Mathf.Clamp01(1f - brushColorV4.z) / 0.5f;
                            fromColorV4.w = toColorV4.w < 0.5f ? Mathf.Clamp01(toColorV4.w) * Mathf.Clamp01(brushColorV4.w) / 0.5f : 1f - Mathf.Clamp01(1f - toColorV4.w) * Mathf.Clamp01(1f - brushColorV4.w) / 0.5f;
                        }
                        else if (brushPaintMode == EPaintMode.LinearBurn)
                        {
                            // LinearBurn and LinearDodge are left unclamped, so RGB can go below 0
                            // or above 1. Only alpha is clamped when written back.
                            fromColorV4.x = toColorV4.x + brushColorV4.x - 1f;
                            fromColorV4.y = toColorV4.y + brushColorV4.y - 1f;
                            fromColorV4.z = toColorV4.z + brushColorV4.z - 1f;
                            fromColorV4.w = toColorV4.w + brushColorV4.w - 1f;
                        }
                        else if (brushPaintMode == EPaintMode.LinearDodge)
                        {
                            fromColorV4.x = toColorV4.x + brushColorV4.x;
                            fromColorV4.y = toColorV4.y + brushColorV4.y;
                            fromColorV4.z = toColorV4.z + brushColorV4.z;
                            fromColorV4.w = toColorV4.w + brushColorV4.w;
                        }
                    }
                    else if (brushPaintTarget == EPaintTarget.Level)
                    {
                        if (erase)
                        {
                            fromColorV4.x = startColorLevelV4.x;
                            fromColorV4.y = startColorLevelV4.y;
                            fromColorV4.z = startColorLevelV4.z;
                            fromColorV4.w = startColorLevelV4.w;
                        }
                        else
                        {
                            // A positive direction heads toward (0, 1); any other value heads
                            // toward (0.5, 0.5). Blue and alpha are fixed because the level
                            // texture stores only red and green.
                            fromColorV4.x = (levelDirection > 0f ? 0f : 0.5f);
                            fromColorV4.y = (levelDirection > 0f ? 1f : 0.5f);
                            fromColorV4.z = 0f;
                            fromColorV4.w = 1f;
                        }
                    }
                    else if (brushPaintTarget == EPaintTarget.Distort)
                    {
                        if (erase)
                        {
                            fromColorV4.x = 0f;
                            fromColorV4.y = 0f;
                            fromColorV4.z = 0f;
                            fromColorV4.w = 1f;
                        }
                        else
                        {
                            // The target is always distortAmount above the current value, so
                            // holding the brush keeps raising red. MoveTowards still limits each
                            // frame's gain to the step size.
                            fromColorV4.x = toColorV4.x + distortAmount;
                            fromColorV4.y = 0f;
                            fromColorV4.z = 0f;
                            fromColorV4.w = 1f;
                        }
                    }
                    // draw
                    resultColorV4 = Vector4.MoveTowards(toColorV4, fromColorV4, bo * deltaTime * 3f);
                    // set
                    colorBuffer[pixelIndex].r = resultColorV4.x;
                    colorBuffer[pixelIndex].g = resultColorV4.y;
                    colorBuffer[pixelIndex].b = resultColorV4.z;
                    // RGB keeps HDR and negative values in the float buffer; only alpha is limited
                    // to 0..1.
                    colorBuffer[pixelIndex].a = Mathf.Clamp01(resultColorV4.w);
                }
            }
            // The full buffer is re-uploaded after each stroke frame, with no mipmaps and the
            // texture left readable.
            resultTexture.SetPixels(colorBuffer);
            resultTexture.Apply(false, false);
        }

        /// <summary>
        /// If either shader is missing, the component disables itself so Update stops running.
        /// Callers must skip all setup when this returns false.
        /// </summary>
        private bool CheckShader()
        {
            if (layerShader == null || brushShader == null)
            {
                this.enabled = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the two materials, fills the vertex, UV and index arrays and builds both meshes.
        /// It then puts the renderer and colliders on a new child object that has an identity local
        /// transform.
        /// </summary>
        private void InitObjects(bool resetTextures)
        {
            if (CheckShader())
            {
                fov = Mathf.Clamp(fov, 1f, 120f);
                material = new Material(layerShader);
                material.name = "canvas-mat";
                brushMaterial = new Material(brushShader);
                brushMaterial.name = "canvas-brush-mat";
                verts = new Vector3[kVertexCount];
                uvs = new Vector2[kVertexCount];
                indices = new int[kIndexCount];
                vertsx = new Vector3[kVertexCount];
                uvsx = new Vector2[kVertexCount];
                CalcVerts();
                CalcUVAndIndices();
                mesh = new Mesh();
                mesh.name = "canvas-mesh";
                mesh.vertices = verts;
                mesh.uv = uvs;
                mesh.triangles = indices;
                meshx = new Mesh();
                meshx.name = "canvas-mesh-x";
                meshx.vertices = vertsx;
                meshx.uv = uvsx;
                meshx.triangles = indices;
                GameObject go = new GameObject("canvas");
                go.transform.parent = transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                mf = go.AddComponent<MeshFilter>();
                mf.sharedMesh = mesh;
                mr = go.AddComponent<MeshRenderer>();
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                mr.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                // Two materials on a single-submesh renderer draw the mesh twice, so the brush
                // preview is layered over the canvas.
                mr.sharedMaterials = new Material[] { material, brushMaterial };
                mc = go.AddComponent<MeshCollider>();
                mc.sharedMesh = mesh;
                // Both colliders sit on the same child object; Compose uses Collider.Raycast on
                // mcx, which tests only that collider.
                mcx = go.AddComponent<MeshCollider>();
                mcx.sharedMesh = meshx;
                if (resetTextures)
                {
                    this.ResetTextures();
                }
            }
        }

        /// <summary>
        /// Recreates all three textures and their float buffers at textureSize and fills them with
        /// the start values. It then records those values in the app* fields, discarding all
        /// painted pixels.
        /// </summary>
        private void ResetTextures()
        {
            // size
            if (textureSize < 16) textureSize = 16;
            else if (textureSize > 1024) textureSize = 1024;
            // destroy objects
            if (maskTex != null)
            {
                Destroy(maskTex);
                maskTex = null;
            }
            if (levelTex != null)
            {
                Destroy(levelTex);
                levelTex = null;
            }
            if (distortTex != null)
            {
                Destroy(distortTex);
                distortTex = null;
            }
            // recreate textures
            maskTex = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false, true);
            maskTex.name = gameObject.name + "-mask";
            maskTex.wrapMode = TextureWrapMode.Clamp;
            maskTex.filterMode = FilterMode.Bilinear;
            levelTex = new Texture2D(textureSize, textureSize, TextureFormat.RGHalf, false, true);
            levelTex.name = gameObject.name + "-level";
            levelTex.wrapMode = TextureWrapMode.Clamp;
            levelTex.filterMode = FilterMode.Bilinear;
            distortTex = new Texture2D(textureSize, textureSize, TextureFormat.RGHalf, false, true);
            distortTex.name = gameObject.name + "-distort";
            distortTex.wrapMode = TextureWrapMode.Clamp;
            distortTex.filterMode = FilterMode.Bilinear;
            maskColors = new Color[textureSize * textureSize];
            levelColors = new Color[textureSize * textureSize];
            distortColors = new Color[textureSize * textureSize];
            // Uses the same startLevel mapping as DrawOnce's erase target, so erasing on the level
            // target returns pixels to this fill.
            Color startColorLevel = new Color(Mathf.Lerp(0.5f, 0f, startLevel), Mathf.Lerp(0.5f, 1f, startLevel), 0f, 1f);
            for (int i = 0; i < maskColors.Length; i++)
            {
                maskColors[i] = startColor;
                levelColors[i] = startColorLevel;
                distortColors[i] = Color.black;
            }
            maskTex.SetPixels(maskColors);
            levelTex.SetPixels(levelColors);
            distortTex.SetPixels(distortColors);
            maskTex.Apply(false, false);
            levelTex.Apply(false, false);
            distortTex.Apply(false, false);
            // The textures are bound immediately so the material is correct even before the next
            // Update.
            material.SetTexture("_MaskTex", maskTex);
            material.SetTexture("_LevelTex", levelTex);
            material.SetTexture("_DistortTex", distortTex);
            appTextureSize = textureSize;
            appStartColor = startColor;
            appStartLevel = startLevel;
        }

        /// <summary>
        /// Releases the objects this component created and nulls each reference, so a repeated call
        /// does nothing.
        /// </summary>
        private void DestroyObjects()
        {
            if (material != null)
            {
                Destroy(material);
                material = null;
            }
            if (mesh != null)
            {
                Destroy(mesh);
                mesh = null;
            }
            if (meshx != null)
            {
                Destroy(meshx);
                meshx = null;
            }
            if (maskTex != null)
            {
                Destroy(maskTex);
                maskTex = null;
            }
            if (levelTex != null)
            {
                Destroy(levelTex);
                levelTex = null;
            }
            if (distortTex != null)
            {
                Destroy(distortTex);
                distortTex = null;
            }
        }

        /// <summary>
        /// Maps each grid point to a direction on the sphere. The point's distance r from the grid
        /// centre becomes an angle of fov * r degrees from the forward axis. For example, with fov
        /// 90, an edge midpoint (r = 0.5) sits at 45 degrees and a corner (r = 0.707) at about 63.6
        /// degrees.
        /// </summary>
        private void CalcVerts()
        {
            for (int i = 0; i <= kSegment; i++)
            {
                for (int j = 0; j <= kSegment; j++)
                {
                    float x = (float)j / (float)kSegment - 0.5f;
                    float y = (float)i / (float)kSegment - 0.5f;
                    Vector2 v2 = new Vector2(x, y);
                    // At the centre, v2 is zero and so is its normalised form. The tangent is 0,
                    // so the vertex lands straight ahead at (0, 0, distance).
                    Vector2 v2n = v2.normalized;
                    float a = fov * v2.magnitude;
                    float t = Mathf.Tan(a * Mathf.Deg2Rad);
                    // Past 90 degrees the tangent turns negative, and the z sign follows it.
                    // Points beyond a right angle therefore wrap behind the origin instead of
                    // flipping forward.
                    verts[i * (kSegment + 1) + j] = ((new Vector3(v2n.x * Mathf.Abs(t), v2n.y * Mathf.Abs(t), (t < 0f ? -1f : 1f))).normalized) * distance;
                    // The wider mesh uses 1.5 times the angle, so it reaches half again as far as
                    // the visible mesh.
                    a = fov * v2.magnitude * 1.5f;
                    t = Mathf.Tan(a * Mathf.Deg2Rad);
                    vertsx[i * (kSegment + 1) + j] = ((new Vector3(v2n.x * Mathf.Abs(t), v2n.y * Mathf.Abs(t), (t < 0f ? -1f : 1f))).normalized) * distance;
                }
            }
            display_fov = fov;
            display_distance = distance;
        }

        /// <summary>
        /// Fills UVs for both meshes and the shared index list. UVs depend only on the grid, so
        /// this runs once, while vertices are rebuilt whenever fov or distance change.
        /// </summary>
        private void CalcUVAndIndices()
        {
            for (int i = 0; i <= kSegment; i++)
            {
                for (int j = 0; j <= kSegment; j++)
                {
                    uvs[i * (kSegment + 1) + j].x = (float)j / kSegment;
                    uvs[i * (kSegment + 1) + j].y = (float)i / kSegment;
                    // The wider mesh's UVs span -0.25..1.25. They match the visible mesh along the
                    // axes: a grid x of -1/3 has angle 0.5 * fov on both and UV (1/6) * 1.5 - 0.25
                    // = 0.
                    uvsx[i * (kSegment + 1) + j].x = (float)j / kSegment * 1.5f - 0.25f;
                    uvsx[i * (kSegment + 1) + j].y = (float)i / kSegment * 1.5f - 0.25f;
                }
            }
            int n = 0;
            for (int i = 0; i < kSegment; i++)
            {
                for (int j = 0; j < kSegment; j++)
                {
                    // Each quad is split into two triangles that share the diagonal from (i, j) to
                    // (i + 1, j + 1).
                    indices[n++] = i * (kSegment + 1) + (j);
                    indices[n++] = (i + 1) * (kSegment + 1) + (j);
                    indices[n++] = (i + 1) * (kSegment + 1) + (j + 1);
                    indices[n++] = (i + 1) * (kSegment + 1) + (j + 1);
                    indices[n++] = (i) * (kSegment + 1) + (j + 1);
                    indices[n++] = (i) * (kSegment + 1) + (j);
                }
            }
        }

        /// <summary>
        /// Reads fields in exactly the order Export writes them, so any change to one must be
        /// mirrored in the other. Texture references are restored by name from fixed Resources
        /// folders.
        /// </summary>
        public void Import(BinaryReader r)
        {
            // The version byte is read only to keep the stream aligned; its value is not checked.
            r.ReadByte(); // version
            gameObject.name = r.ReadString();
            Vector3 eulerAngles = Vector3.zero;
            eulerAngles.x = r.ReadSingle();
            eulerAngles.y = r.ReadSingle();
            eulerAngles.z = r.ReadSingle();
            transform.eulerAngles = eulerAngles;
            string str = r.ReadString();
            if (!String.IsNullOrEmpty(str))
            {
                baseTexture = Resources.Load<Texture2D>("Textures/Nebula/" + str);
            }
            else
            {
                baseTexture = null;
            }
            blendMode = (EBlendMode)r.ReadInt16();
            multiplier = r.ReadSingle();
            tintColor.r = r.ReadSingle();
            tintColor.g = r.ReadSingle();
            tintColor.b = r.ReadSingle();
            tintColor.a = r.ReadSingle();
            fov = r.ReadSingle();
            distance = r.ReadSingle();
            sortingOrder = r.ReadInt32();
            // import compose
            appTextureSize = r.ReadInt32();
            appStartColor.r = r.ReadSingle();
            appStartColor.g = r.ReadSingle();
            appStartColor.b = r.ReadSingle();
            appStartColor.a = r.ReadSingle();
            appStartLevel = r.ReadSingle();
            textureSize = appTextureSize;
            startColor = appStartColor;
            startLevel = appStartLevel;
            ResetTextures();
            locked = r.ReadBoolean();
            str = r.ReadString();
            if (!String.IsNullOrEmpty(str))
            {
                brushTex = Resources.Load<Texture2D>("Textures/Brush/" + str);
            }
            else
            {
                brushTex = null;
            }
            brushSize.x = r.ReadSingle();
            brushSize.y = r.ReadSingle();
            brushRotation = r.ReadSingle();
            brushOpacity = r.ReadSingle();
            brushPaintTarget = (EPaintTarget)r.ReadByte();
            brushPaintMode = (EPaintMode)r.ReadByte();
            brushColor.r = r.ReadSingle();
            brushColor.g = r.ReadSingle();
            brushColor.b = r.ReadSingle();
            brushColor.a = r.ReadSingle();
            levelDirection = r.ReadSingle();
            distortAmount = r.ReadSingle();
            erase = r.ReadBoolean();
            r.ReadByte(); // encoding
            int length = r.ReadInt32();
            // A stored pixel count that differs from the buffer sizes leaves the rest of the
            // stream unread.
            if (length == maskColors.Length && length == levelColors.Length && length == distortColors.Length)
            {
                for (int i = 0; i < length; i++)
                {
                    maskColors[i].r = r.ReadSingle();
                    maskColors[i].g = r.ReadSingle();
                    maskColors[i].b = r.ReadSingle();
                    maskColors[i].a = r.ReadSingle();
                }
                for (int i = 0; i < length; i++)
                {
                    // Level and distort store only red and green per pixel, so blue and alpha are
                    // filled in here.
                    levelColors[i].r = r.ReadSingle();
                    levelColors[i].g = r.ReadSingle();
                    levelColors[i].b = 0f;
                    levelColors[i].a = 1f;
                }
                for (int i = 0; i < length; i++)
                {
                    distortColors[i].r = r.ReadSingle();
                    distortColors[i].g = r.ReadSingle();
                    levelColors[i].b = 0f;
                    levelColors[i].a = 1f;
                }
                maskTex.SetPixels(maskColors);
                levelTex.SetPixels(levelColors);
                distortTex.SetPixels(distortColors);
                maskTex.Apply(false, false);
                levelTex.Apply(false, false);
                distortTex.Apply(false, false);
                int stopNum = r.ReadInt32();
                // The stream ends with a fixed marker word that Export always writes last.
                Assert.True(stopNum == 0x7FFFCCCC, "Unexpected data ending");
            }
            else
            {
                Assert.CannotBeReached();
            }
        }

        /// <summary>
        /// Writes the layer's transform, render settings, canvas start settings, brush state and
        /// then all pixel buffers. The mask uses four floats per pixel, while level and distort use
        /// two.
        /// </summary>
        public void Export(BinaryWriter w)
        {
            // The version and encoding bytes are always written as 0.
            w.Write((byte)0); // version
            w.Write(gameObject.name);
            w.Write(transform.eulerAngles.x);
            w.Write(transform.eulerAngles.y);
            w.Write(transform.eulerAngles.z);
            if (baseTexture != null)
            {
                w.Write(baseTexture.name);
            }
            else
            {
                w.Write(String.Empty);
            }
            w.Write((Int16)blendMode);
            w.Write(multiplier);
            w.Write(tintColor.r);
            w.Write(tintColor.g);
            w.Write(tintColor.b);
            w.Write(tintColor.a);
            w.Write(fov);
            w.Write(distance);
            w.Write(sortingOrder);
            // Writes the recorded start settings rather than the live inspector fields, because
            // the buffers were built from these.
            w.Write(appTextureSize);
            w.Write(appStartColor.r);
            w.Write(appStartColor.g);
            w.Write(appStartColor.b);
            w.Write(appStartColor.a);
            w.Write(appStartLevel);
            w.Write(locked);
            if (brushTex != null)
            {
                w.Write(brushTex.name);
            }
            else
            {
                w.Write(String.Empty);
            }
            w.Write(brushSize.x);
            w.Write(brushSize.y);
            w.Write(brushRotation);
            w.Write(brushOpacity);
            w.Write((byte)brushPaintTarget);
            w.Write((byte)brushPaintMode);
            w.Write(brushColor.r);
            w.Write(brushColor.g);
            w.Write(brushColor.b);
            w.Write(brushColor.a);
            w.Write(levelDirection);
            w.Write(distortAmount);
            w.Write(erase);
            w.Write((byte)0); // encoding
            // For example, an applied size of 512 gives 262,144 pixels per buffer. This count must
            // equal each buffer length for the pixel data to be written.
            int length = appTextureSize * appTextureSize;
            if (length == maskColors.Length && length == levelColors.Length && length == distortColors.Length)
            {
                w.Write(length);
                for (int i = 0; i < length; i++)
                {
                    w.Write(maskColors[i].r);
                    w.Write(maskColors[i].g);
                    w.Write(maskColors[i].b);
                    w.Write(maskColors[i].a);
                }
                for (int i = 0; i < length; i++)
                {
                    w.Write(levelColors[i].r);
                    w.Write(levelColors[i].g);
                }
                for (int i = 0; i < length; i++)
                {
                    w.Write(distortColors[i].r);
                    w.Write(distortColors[i].g);
                }
            }
            else
            {
                Assert.CannotBeReached();
                w.Write(0);
            }
            // This marker is written even when the pixel block is replaced by a zero count.
            w.Write(0x7FFFCCCC); // end chunk
        }
    }
}
