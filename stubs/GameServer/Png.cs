// Stand-in for the game's picture host: a blank PNG of the size the file name asks for (pic/name_WxH.png), else 64x64.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

static class Png
{
    public static byte[] Blank(string name)
    {
        var m = Regex.Match(name, @"_(\d+)x(\d+)\.png$");
        int w = m.Success ? int.Parse(m.Groups[1].Value) : 64, h = m.Success ? int.Parse(m.Groups[2].Value) : 64;
        var raw = new byte[(w * 4 + 1) * h];
        for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i % (w * 4 + 1) == 0 ? 0 : 255);
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        BigEndian(ihdr, 0, w); BigEndian(ihdr, 4, h);
        ihdr[8] = 8; ihdr[9] = 6;
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BigEndian(head, 0, data.Length);
        Encoding.ASCII.GetBytes(type).CopyTo(head, 4);
        s.Write(head, 0, 8);
        s.Write(data, 0, data.Length);
        var crc = new byte[4];
        BigEndian(crc, 0, (int)Crc(head, data));
        s.Write(crc, 0, 4);
    }

    static uint Crc(byte[] head, byte[] data)
    {
        uint c = 0xffffffff;
        void Add(byte b) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1; }
        for (int i = 4; i < 8; i++) Add(head[i]);
        foreach (var b in data) Add(b);
        return c ^ 0xffffffff;
    }
}
