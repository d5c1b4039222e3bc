// Stand-in for the app's backend server, serving the protocol the scripts call,
// for the example host and the tests. Builds blank (all white, opaque) PNG images in memory.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Backend
{
    static class BlankPng
    {
        static readonly uint[] CrcTable = MakeCrcTable();

        public static byte[] Create(int width, int height)
        {
            // Raw scanlines: filter byte 0, then RGBA 255,255,255,255 per pixel.
            byte[] raw = new byte[(1 + width * 4) * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + width * 4);
                raw[row] = 0;
                for (int i = 1; i <= width * 4; i++) raw[row + i] = 0xFF;
            }
            byte[] idat;
            using (MemoryStream z = new MemoryStream())
            {
                using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                    zs.Write(raw, 0, raw.Length);
                idat = z.ToArray();
            }

            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width);
            WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type RGBA; compression, filter, interlace = 0

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", idat);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void Chunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
            crc = Crc(crc, body, 0, body.Length) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteBE(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte[] buf, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
                crc = CrcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        static void WriteBE(byte[] buf, int offset, uint v)
        {
            buf[offset] = (byte)(v >> 24);
            buf[offset + 1] = (byte)(v >> 16);
            buf[offset + 2] = (byte)(v >> 8);
            buf[offset + 3] = (byte)v;
        }
    }
}
