// Stand-in for UnityEngine.Texture2D (Unity engine): an image of a size. The stand-in decodes no pixels:
// LoadImage keeps the encoded file and reads only its size (PNG or JPEG header); EncodeToPNG gives back a
// loaded PNG file, or writes a blank (transparent) PNG of the texture's size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private byte[] png;
        public int width;
        public int height;

        /// <summary>For the asset reader's placeholders.</summary>
        internal Texture2D() : this(2, 2)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size of the PNG or JPEG file in data; false (texture unchanged) if it is neither.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (ReadPngSize(data, out w, out h))
                png = (byte[])data.Clone();
            else if (ReadJpegSize(data, out w, out h))
                png = null;
            else
                return false;
            width = w;
            height = h;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            return png != null ? (byte[])png.Clone() : BlankPng(width, height);
        }

        static bool ReadPngSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (d == null || d.Length < 24) return false;
            for (int i = 0; i < 8; i++)
                if (d[i] != sig[i]) return false;
            w = BigEndian(d, 16);
            h = BigEndian(d, 20);
            return true;
        }

        static bool ReadJpegSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int p = 2;
            while (p + 9 < d.Length)
            {
                if (d[p] != 0xFF) return false;
                byte marker = d[p + 1];
                int len = (d[p + 2] << 8) | d[p + 3];
                // Start-of-frame markers carry the size: C0..CF except C4 (huffman), C8, CC (arithmetic).
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = (d[p + 5] << 8) | d[p + 6];
                    w = (d[p + 7] << 8) | d[p + 8];
                    return true;
                }
                p += 2 + len;
            }
            return false;
        }

        static int BigEndian(byte[] d, int at)
        {
            return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3];
        }

        static byte[] BlankPng(int w, int h)
        {
            var raw = new byte[(w * 4 + 1) * h];   // each row: filter byte 0, then RGBA zeros
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true))
                    z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            var ihdr = new byte[13];
            PutBigEndian(ihdr, 0, w);
            PutBigEndian(ihdr, 4, h);
            ihdr[8] = 8;    // bit depth
            ihdr[9] = 6;    // RGBA
            using (var o = new MemoryStream())
            {
                o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                Chunk(o, "IHDR", ihdr);
                Chunk(o, "IDAT", idat);
                Chunk(o, "IEND", new byte[0]);
                return o.ToArray();
            }
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var head = new byte[8];
            PutBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            o.Write(head, 0, 8);
            o.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (var b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            PutBigEndian(tail, 0, (int)(crc ^ 0xFFFFFFFF));
            o.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        static void PutBigEndian(byte[] d, int at, int v)
        {
            d[at] = (byte)(v >> 24);
            d[at + 1] = (byte)(v >> 16);
            d[at + 2] = (byte)(v >> 8);
            d[at + 3] = (byte)v;
        }
    }
}
