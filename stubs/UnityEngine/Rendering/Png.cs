// Stand-in for the engine (UnityEngine): the PNG writer and reader behind Texture2D.EncodeToPNG and LoadImage.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_CrcTable;

        private static uint Crc(byte[] type, byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_CrcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in type) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        private static uint ReadUInt(byte[] d, int o)
        {
            return ((uint)d[o] << 24) | ((uint)d[o + 1] << 16) | ((uint)d[o + 2] << 8) | d[o + 3];
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] t = Encoding.ASCII.GetBytes(type);
            WriteUInt(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            WriteUInt(s, Crc(t, data));
        }

        // rgba: width*height*4 bytes, top row first.
        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            MemoryStream header = new MemoryStream();
            WriteUInt(header, (uint)width);
            WriteUInt(header, (uint)height);
            header.WriteByte(8);  // bit depth
            header.WriteByte(6);  // colour type RGBA
            header.WriteByte(0); header.WriteByte(0); header.WriteByte(0);

            MemoryStream compressed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                int stride = width * 4;
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);   // filter: none
                    z.Write(rgba, y * stride, stride);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Returns width*height*4 RGBA bytes, top row first; null when the data is not a PNG this reader handles.
        public static byte[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 8) return null;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return null;

            int bitDepth = 0, colourType = 0, interlace = 0;
            byte[] palette = null, paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int length = (int)ReadUInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (length < 0 || body + length > data.Length) return null;
                if (type == "IHDR")
                {
                    width = (int)ReadUInt(data, body);
                    height = (int)ReadUInt(data, body + 4);
                    bitDepth = data[body + 8];
                    colourType = data[body + 9];
                    interlace = data[body + 12];
                }
                else if (type == "PLTE") { palette = new byte[length]; Array.Copy(data, body, palette, 0, length); }
                else if (type == "tRNS") { paletteAlpha = new byte[length]; Array.Copy(data, body, paletteAlpha, 0, length); }
                else if (type == "IDAT") idat.Write(data, body, length);
                else if (type == "IEND") break;
                pos = body + length + 4;
            }
            // Only 8-bit, non-interlaced PNGs decode here, and anything else gives null; Unity's
            // LoadImage also reads JPG data.
            if (width <= 0 || height <= 0 || bitDepth != 8 || interlace != 0) return null;

            int channels;
            switch (colourType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; if (palette == null) return null; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }

            int stride = width * channels;
            byte[] raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                if (read < raw.Length) return null;
            }

            byte[] prev = new byte[stride], cur = new byte[stride];
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    int add;
                    switch (filter)
                    {
                        case 0: add = 0; break;
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) >> 1; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            add = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
                            break;
                        default: return null;
                    }
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 4, s = x * channels;
                    switch (colourType)
                    {
                        case 0: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = 255; break;
                        case 4: rgba[o] = rgba[o + 1] = rgba[o + 2] = cur[s]; rgba[o + 3] = cur[s + 1]; break;
                        case 2: rgba[o] = cur[s]; rgba[o + 1] = cur[s + 1]; rgba[o + 2] = cur[s + 2]; rgba[o + 3] = 255; break;
                        case 6: rgba[o] = cur[s]; rgba[o + 1] = cur[s + 1]; rgba[o + 2] = cur[s + 2]; rgba[o + 3] = cur[s + 3]; break;
                        case 3:
                            int idx = cur[s];
                            if (idx * 3 + 2 >= palette.Length) return null;
                            rgba[o] = palette[idx * 3]; rgba[o + 1] = palette[idx * 3 + 1]; rgba[o + 2] = palette[idx * 3 + 2];
                            rgba[o + 3] = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] : (byte)255;
                            break;
                    }
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            return rgba;
        }
    }
}
