/*
 * Keeps a tree of group objects and ComposeLayer objects under this component in step with a
 * binary document file, and can render the scene into six cube-face PNGs. The document is loaded
 * once in Start, then saved on Shift+S, every 300 seconds when a path is set, and in OnDestroy. A
 * failed load sets loadFailed, which blocks every save until Shift+S clears it. Export and Import
 * walk the hierarchy recursively and must stay field-for-field in step.
 */
using System.IO;
using WinAPI;
using UnityEngine;
using UnityEngine.Rendering;

namespace UniverseBox
{
    public class UniverseComposer : MonoBehaviour
    {
        [Header("Compose")]
        public string docPath;
        /// <summary>
        /// Used as a filename prefix, not a folder: Generate appends "-front.png" and the other
        /// suffixes directly to it.
        /// </summary>
        public string genDir;
        public bool generate;
        [Header("Runtime Compose")]
        public bool addLayer;
        [Header("References")]
        public ComposeLayer layerPrefab;
        public Texture2D[] baseTextures;
        public Texture2D[] brushTextures;

        /// <summary>
        /// Seconds counted toward the 300-second autosave; a manual save does not reset it.
        /// </summary>
        float timeSinceLastSave;
        bool loadFailed;

        void Start() => LoadDocument();

        void Update()
        {
            if (addLayer)
            {
                addLayer = false;
                AddLayer(transform);
            }

            // 保存
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.S))
            {
                // This is the only place that clears the failed-load guard, so Shift+S forces a
                // save even after a read error.
                loadFailed = false;
                SaveDocument();
            }
            timeSinceLastSave += Time.deltaTime;
            if (timeSinceLastSave > 300)
            {
                timeSinceLastSave = 0;
                if (!string.IsNullOrEmpty(docPath))
                {
                    SaveDocument();
                }
            }
            if (generate)
            {
                generate = false;
                Generate();
            }
        }

        void OnDestroy() => SaveDocument();

        /// <summary>
        /// The name counts the active ComposeLayers under the composer, and this count already
        /// includes the new instance when trans lies under the composer, so the first layer is
        /// named layer-1.
        /// </summary>
        ComposeLayer AddLayer(Transform trans)
        {
            var comp = Instantiate(layerPrefab, Vector3.zero, Quaternion.identity, trans);
            comp.gameObject.name = "layer-" + GetComponentsInChildren<ComposeLayer>().Length;
            comp.composer = this;
            return comp;
        }

        /// <summary>
        /// If the length-prefixed tag does not match exactly, nothing more is read. Otherwise one
        /// ignored byte follows, and then the group tree starting at this object's own transform.
        /// </summary>
        public void Import(BinaryReader r)
        {
            var tag = r.ReadString();
            if (!tag.Equals("Universe Box Document"))
            {
                Debug.LogError("错误的文档标识符");
                return;
            }
            r.ReadByte();
            ImportGroup(transform, r);
        }
        /// <summary>
        /// Each record is an ignored byte and then an int flag: 1 means layer data follows for
        /// ComposeLayer.Import; any other value means a group with a name, three Euler angles, a
        /// child count and that many child records.
        /// </summary>
        void ImportGroup(Transform trans, BinaryReader r)
        {
            r.ReadByte();
            int flag = r.ReadInt32();
            // 图层
            if (flag == 1)
            {
                // trans is the empty placeholder made by the parent's loop, so the layer is
                // created beside it and the placeholder is destroyed at frame end. Each
                // placeholder is appended before its layer, so siblings keep their document order
                // once the placeholders are gone.
                var comp = AddLayer(trans.parent);
                comp.Import(r);
                Destroy(trans.gameObject);
            }
            // 层级
            else
            {
                trans.gameObject.name = r.ReadString();

                // Groups are reset to the origin and only their world rotation is restored;
                // position and scale are not stored.
                trans.position = Vector3.zero;
                var euler = Vector3.zero;
                euler.x = r.ReadSingle();
                euler.y = r.ReadSingle();
                euler.z = r.ReadSingle();
                trans.eulerAngles = euler;

                int childCount = r.ReadInt32();
                for (int i = 0; i < childCount; i++)
                {
                    var newObj = new GameObject();
                    newObj.transform.parent = trans;
                    ImportGroup(newObj.transform, r);
                }
            }
        }

        public void Export(BinaryWriter w)
        {
            w.Write("Universe Box Document");
            w.Write((byte)0);
            ExportGroup(transform, w);
        }
        /// <summary>
        /// An object that has a ComposeLayer is written as a leaf with flag 1, and its children are
        /// not visited. Any other object writes its name, world Euler angles, child count and then
        /// each child in index order, matching ImportGroup.
        /// </summary>
        void ExportGroup(Transform trans, BinaryWriter w)
        {
            w.Write((byte)0);
            var layer = trans.GetComponent<ComposeLayer>();
            if (layer != null)
            {
                w.Write((int)1);
                layer.Export(w);
            }
            else
            {
                w.Write((int)0);
                w.Write(trans.gameObject.name);
                w.Write(trans.eulerAngles.x);
                w.Write(trans.eulerAngles.y);
                w.Write(trans.eulerAngles.z);
                w.Write(trans.childCount);
                for (int i = 0; i < trans.childCount; i++)
                    ExportGroup(trans.GetChild(i), w);
            }
        }

        void LoadDocument()
        {
            // A missing file is not an error: the scene stays as it is and loadFailed stays false,
            // so the first save creates the document.
            bool exists = File.Exists(docPath);
            if (exists)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(docPath);
                    // 尝试获取目录
                    if (fileInfo == null || fileInfo.Directory == null)
                    {
                        Debug.LogError("路径无效。");
                        return;
                    }
                    // 打开文件
                    using (FileStream stream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read))
                    using (BinaryReader r = new BinaryReader(stream))
                    {
                        Import(r);
                        Debug.Log("文档已加载。\r\n" + fileInfo.FullName);
                    }
                }
                catch (System.Exception e)
                {
                    // Import may already have changed part of the hierarchy, so saves stay blocked
                    // and the partial state is not written over the file.
                    loadFailed = true;
                    Debug.LogError("文档读取失败\r\n" + e);
                }
            }
        }
        void SaveDocument()
        {
            if (loadFailed)
            {
                Debug.LogError("文档读取失败，文档未保存。");
                return;
            }
            if (string.IsNullOrEmpty(docPath))
            {
                Debug.Log("路径为空，文档未保存。");
                return;
            }
            try
            {
                FileInfo fileInfo = new FileInfo(docPath);
                // 尝试获取目录
                if (fileInfo == null || fileInfo.Directory == null)
                {
                    Debug.LogError("路径无效，文档未保存。");
                    return;
                }
                // 创建目录
                if (!Directory.Exists(fileInfo.Directory.FullName))
                {
                    Directory.CreateDirectory(fileInfo.Directory.FullName);
                }
                // 打开文件
                using (FileStream stream = new FileStream(fileInfo.FullName, FileMode.Create, FileAccess.Write))
                using (BinaryWriter w = new BinaryWriter(stream))
                {
                    Export(w);
                    Debug.Log("文档已保存。\r\n" + fileInfo.FullName);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("文档保存失败\r\n" + e);
            }
        }

        /// <summary>
        /// A temporary camera at the origin renders once per axis direction. A 90-degree field of
        /// view with a square aspect makes each image one cube face, so the six images together
        /// cover every direction.
        /// </summary>
        void Generate()
        {
            var texture = new RenderTexture(2048, 2048, 24, RenderTextureFormat.ARGB32);
            var texture2d = new Texture2D(2048, 2048, TextureFormat.ARGB32, false, false);
            var go = new GameObject();
            var cam = go.AddComponent<Camera>();
            cam.targetTexture = texture;
            cam.fieldOfView = 90;
            cam.aspect = 1;
            cam.renderingPath = RenderingPath.Forward;
            cam.clearFlags = CameraClearFlags.SolidColor;
            // This copies the main camera's background, so a camera tagged MainCamera must exist.
            cam.backgroundColor = Camera.main.backgroundColor;
            cam.farClipPlane = 10000;
            cam.depth = 1;
            cam.allowHDR = true;
            // ReadPixels copies from the active RenderTexture, which stays set to this texture for
            // all six faces even after targetTexture is cleared.
            RenderTexture.active = texture;

            cam.transform.rotation = Quaternion.LookRotation(Vector3.forward);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            var bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-front.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            cam.transform.rotation = Quaternion.LookRotation(Vector3.back);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-back.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            cam.transform.rotation = Quaternion.LookRotation(Vector3.right);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-right.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            cam.transform.rotation = Quaternion.LookRotation(Vector3.left);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-left.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            cam.transform.rotation = Quaternion.LookRotation(Vector3.up);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-up.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            cam.transform.rotation = Quaternion.LookRotation(Vector3.down);
            cam.targetTexture = texture;
            cam.Render();
            cam.targetTexture = null;
            texture2d.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            bytes = texture2d.EncodeToPNG();
            using (FileStream stream = new FileStream(genDir + "-down.png", FileMode.Create, FileAccess.Write))
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            RenderTexture.active = null;
            Destroy(cam);
            Destroy(go);
            Destroy(texture);
        }
    }
}
