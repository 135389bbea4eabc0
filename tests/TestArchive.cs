/*
 * Builds a 2,048-byte archive of four 512-byte blocks in memory and writes it to a new temp file;
 * the caller must delete that file. Block 0 holds a 16-byte header, five 16-byte table entries and
 * the 23-byte name table. Blocks 1, 2 and 3 hold the stored text, the zeroed resource and the
 * deflated bytes, matching the block numbers written into the file entries. The counts, sizes and
 * versions the tests expect follow from the values passed to Directory and File here.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace LORVIVIO.Rpf.Tests
{
    /// <summary>
    /// Writes a small plain RPF7 archive: a stored file and a resource at the root, and a
    /// deflated file in a folder.
    /// </summary>
    internal static class TestArchive
    {
        public static readonly byte[] Stored = Encoding.ASCII.GetBytes("stored at the root");
        public static readonly byte[] Deflated = Encoding.ASCII.GetBytes(new string('b', 2000));
        public static readonly byte[] Resource = new byte[64];

        // Virtual: version 2, chunks of 0x200, one page of 256 chunks.
        public const uint VirtualFlags = (2u << 28) | (1u << 4);

        // Physical: version 5, chunks of 0x400, three pages of 128 chunks.
        public const uint PhysicalFlags = (5u << 28) | (3u << 5) | 1u;

        public static string Write()
        {
            byte[] packed;
            using (MemoryStream buffer = new MemoryStream())
            {
                // With leaveOpen set to true, the buffer stays usable after the deflater is
                // disposed, and that disposal flushes the final compressed block before ToArray.
                using (DeflateStream deflater = new DeflateStream(buffer, CompressionMode.Compress, true))
                {
                    deflater.Write(Deflated, 0, Deflated.Length);
                }

                packed = buffer.ToArray();
            }

            // The leading zero gives the root name offset 0; the other names start at offsets 1,
            // 7, 11 and 17, as passed below.
            byte[] names = Encoding.ASCII.GetBytes("\0a.txt\0dir\0x.ydr\0b.txt\0");
            byte[] archive = new byte[512 * 4];
            using (BinaryWriter writer = new BinaryWriter(new MemoryStream(archive)))
            {
                writer.Write(new byte[] { 0x37, 0x46, 0x50, 0x52 });
                writer.Write(5);
                writer.Write(names.Length);
                writer.Write(0x4E45504F);
                // The root's children are entries 1 to 3, and dir's single child is entry 4.
                Directory(writer, 0, 1, 3);
                File(writer, 1, 0, 1, (uint)Stored.Length, 0);
                Directory(writer, 7, 4, 1);
                File(writer, 11, (uint)Resource.Length, 2 | 0x800000, VirtualFlags, PhysicalFlags);
                File(writer, 17, (uint)packed.Length, 3, (uint)Deflated.Length, 0);
                writer.Write(names);
            }

            Array.Copy(Stored, 0, archive, 512, Stored.Length);
            Array.Copy(Resource, 0, archive, 1024, Resource.Length);
            Array.Copy(packed, 0, archive, 1536, packed.Length);
            string path = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(path, archive);
            return path;
        }

        private static void Directory(BinaryWriter writer, uint name, uint first, uint count)
        {
            writer.Write(name);
            writer.Write(0x7FFFFF00);
            writer.Write(first);
            writer.Write(count);
        }

        private static void File(BinaryWriter writer, ulong name, ulong size, ulong block, uint first, uint second)
        {
            // The name offset goes in bits 0 to 15, the disk size in bits 16 to 39, and the block
            // number from bit 40 up.
            writer.Write(name | (size << 16) | (block << 40));
            writer.Write(first);
            writer.Write(second);
        }
    }
}
