// Stands in for Unity's textures: Texture2D keeps its pixels (bottom row first, as Unity) and reads and writes PNG
// through StbImageSharp and StbImageWriteSharp; the camera's frame is a Texture2D the host sets.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24,
        ARGB32,
        RGBA32
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        /// <summary>
        /// The format and mipmap arguments are ignored: pixels are kept as floating-point colours
        /// with alpha, whereas Unity stores them in the given format, so RGB24 would drop alpha.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Resize(width, height);
        }

        private void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            _pixels = new Color[newWidth * newHeight];
        }

        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (var row = 0; row < blockHeight; row++)
            {
                System.Array.Copy(_pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, whereas Unity clamps or repeats
        /// them according to the wrap mode, which defaults to repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx),
                              Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }

        public void Apply()
        {
        }

        /// The stand-in's renderer draws nothing: the texture keeps its size and pixels.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public bool LoadImage(byte[] data)
        {
            // Data that cannot be decoded makes the decoder throw, whereas Unity's LoadImage
            // returns false.
            var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            for (var i = 0; i < _pixels.Length; i++)
            {
                var p = ByteOffset(i);
                _pixels[i] = new Color(image.Data[p] / 255f, image.Data[p + 1] / 255f, image.Data[p + 2] / 255f, image.Data[p + 3] / 255f);
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[_pixels.Length * 4];
            for (var i = 0; i < _pixels.Length; i++)
            {
                var p = ByteOffset(i);
                var c = _pixels[i];
                data[p] = ToByte(c.r);
                data[p + 1] = ToByte(c.g);
                data[p + 2] = ToByte(c.b);
                data[p + 3] = ToByte(c.a);
            }
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// Where pixel i (bottom row first, as Unity) lies in RGBA bytes stored top row first, as PNG.
        private int ByteOffset(int i) => ((height - 1 - i / width) * width + i % width) * 4;

        private static byte ToByte(float f) => (byte)System.MathF.Round(Mathf.Clamp(f, 0f, 1f) * 255f);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public struct WebCamDevice
    {
        public WebCamDevice(string name, bool isFrontFacing)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
        }

        public string name { get; }
        public bool isFrontFacing { get; }
    }

    /// The devices and the frame every camera shows are set by the host.
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];
        public static Texture2D frame { get; set; }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName;
        }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame => isPlaying && frame != null;
        /// <summary>
        /// Fixed at zero, whereas Unity reports the device's rotation.
        /// </summary>
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;
        public override int width => frame != null ? frame.width : 16;
        public override int height => frame != null ? frame.height : 16;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) => frame.GetPixels(x, y, blockWidth, blockHeight);
    }
}
