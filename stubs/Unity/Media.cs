// Stand-in for the Unity engine's textures, sprites and sound. Images are decoded and encoded by the
// served packages StbImageSharp and StbImageWriteSharp; sound is a device that is not rebuilt: a clip is
// made from Ogg Vorbis bytes, and playing it logs its name.
using System;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Its pixels are kept as RGBA bytes.</summary>
    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        /// <summary>Decodes PNG or JPEG bytes and takes the image's size; false where they are no image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        internal static Texture2D FromBytes(byte[] data)
        {
            var texture = new Texture2D(1, 1);
            return texture.LoadImage(data) ? texture : null;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public enum AudioType
    {
        OGGVORBIS
    }

    public class AudioClip : Object
    {
        /// <summary>A clip where the bytes begin with an Ogg page holding the Vorbis identification header, else null.</summary>
        internal static AudioClip Create(string name, byte[] data)
        {
            int packet = data.Length > 27 ? 27 + data[26] : 0;
            bool isOggVorbis = packet > 0 && data.Length >= packet + 7
                && Encoding.ASCII.GetString(data, 0, 4) == "OggS"
                && Encoding.ASCII.GetString(data, packet, 7) == "\u0001vorbis";
            return isOggVorbis ? new AudioClip { name = name } : null;
        }
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("PlayOneShot: " + clip?.name);
        }
    }
}
