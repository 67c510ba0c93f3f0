/*
 * Writes a square PNG of random RGBA noise to the file at path when the gen flag is ticked. Update
 * turns the flag into one call to Generate, which fills the texture, uploads it, encodes it,
 * writes it and then destroys it.
 */
using System.IO;
using GALRIDOR;
using UnityEngine;

namespace UniverseBox
{
    public class GenRandomTexture : MonoBehaviour
    {
        public bool gen;
        public string path = @"D:\random-colors-256.png";
        public int size = 256;

        void Start() { }

        void Update()
        {
            if (gen)
            {
                // The flag is cleared before generating, so one tick produces exactly one image.
                gen = false;
                Generate();
            }
        }

        void Generate()
        {
            var texture2d = new Texture2D(size, size);
            var r = new GALRIDOR.Random((uint)Time.frameCount);
            for (int i = 0; i < size; ++i)
                for (int j = 0; j < size; ++j)
                    texture2d.SetPixel(j, i, new Color((float)r.Range01(), (float)r.Range01(), (float)r.Range01(), (float)r.Range01()));
            // After every pixel is set once, size*size*10 more random positions are overwritten;
            // at size 256 that is 655,360 extra writes.
            for (int i = 0; i < size * size * 10; ++i)
                texture2d.SetPixel(r.Range(0, size), r.Range(0, size), new Color((float)r.Range01(), (float)r.Range01(), (float)r.Range01(), (float)r.Range01()));
            texture2d.Apply();
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                var bytes = texture2d.EncodeToPNG();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
            Destroy(texture2d);
        }
    }
}
