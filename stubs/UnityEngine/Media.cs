// Stand-in for the Unity engine's sprites, textures, sound and particles. Nothing is drawn or
// heard: they keep their state. A SpriteRenderer that leaves the camera's view sends
// OnBecameInvisible; a Texture2D encodes as a blank PNG of its size.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string _name) { name = _name; }
    }

    public class SpriteRenderer : Component
    {
        // The camera shows x -3.2..3.2 and y -5.2..5.2 around the origin.
        public static Rect cameraView = new Rect(-3.2f, -5.2f, 6.4f, 10.4f);
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
        public bool flipX;
        public int sortingOrder;
        bool isVisible;

        public Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));

        internal void CheckVisibility()
        {
            Bounds b = bounds;
            bool visible = b.max.x >= cameraView.x && b.min.x <= cameraView.x + cameraView.width && b.max.y >= cameraView.y && b.min.y <= cameraView.y + cameraView.height;
            if (isVisible && !visible)
            {
                foreach (Component c in gameObject.components.ToArray())
                {
                    (c as MonoBehaviour)?.SendMessage("OnBecameInvisible");
                }
            }
            isVisible = visible;
        }
    }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int _width, int _height, TextureFormat _format = TextureFormat.RGB24, bool _mipChain = false)
        {
            width = _width;
            height = _height;
        }

        public void ReadPixels(Rect _source, int _destX, int _destY) { }
        public void Apply() { }

        // A blank (black) RGB image: signature, IHDR, one zlib IDAT of empty rows, IEND.
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(width));
            header.Write(BigEndian(height));
            header.Write(new byte[] { 8, 2, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++)
                {
                    z.Write(row);
                }
            }
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int _value) => new[] { (byte)(_value >> 24), (byte)(_value >> 16), (byte)(_value >> 8), (byte)_value };

        static void Chunk(Stream _png, string _type, byte[] _data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(_type);
            _png.Write(BigEndian(_data.Length));
            _png.Write(typed);
            _png.Write(_data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed.Concat(_data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            _png.Write(BigEndian((int)~crc));
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public AudioClip lastOneShot;
        public float pitch = 1;
        public bool loop;
        public bool isPlaying;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip _clip) => lastOneShot = _clip;
    }

    // A system plays for its duration; one whose stop action is Disable then deactivates its object.
    public class ParticleSystem : Component
    {
        public float duration = 1;
        public bool disableWhenStopped;
        float playingUntil = -1;

        public bool isPlaying => playingUntil >= Time.time;

        public void Play(bool _withChildren = true) => playingUntil = gameObject.activeInHierarchy ? Time.time + duration : -1;
        public void Stop() => playingUntil = -1;

        internal void CheckStopped()
        {
            if (disableWhenStopped && playingUntil >= 0 && !isPlaying)
            {
                playingUntil = -1;
                gameObject.SetActive(false);
            }
        }
    }
}
