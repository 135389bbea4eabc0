// Stand-in for LORVIVIO.ManagedRage's Packfile, a native wrapper that cannot be had: reads
// unencrypted RPF7 archives for real, as ../shared/rpf7-standin.md sets it out, and nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace LORVIVIO.ManagedRage
{
    public class Packfile : IDisposable
    {
        private const uint Magic = 0x52504637;
        private const uint OpenEncryption = 0x4E45504F;

        private FileStream _stream;
        private List<PackEntry> _entries = new List<PackEntry>();

        public enum etPlatform
        {
            PLATFORM_UNKNOWN,
            PLATFORM_PSN,
            PLATFORM_PS3,
            PLATFORM_X360,
            PLATFORM_WIN32,
            PLATFORM_WINDURANGO,
            PLATFORM_DURANGO
        }

        /// <summary>
        /// Gets every entry but the root, in table order.
        /// </summary>
        public IEnumerable<PackEntry> Entries
        {
            get { return _entries.Skip(1); }
        }

        public uint EncryptionKey { get; private set; }

        public etPlatform Platform
        {
            get { return _entries.Count != 0 ? etPlatform.PLATFORM_WIN32 : etPlatform.PLATFORM_UNKNOWN; }
        }

        public ulong VirtualLeafSize
        {
            get { return Resources.Select(e => e.VirtualChunkSize).DefaultIfEmpty(0UL).Min(); }
        }

        public ulong PhysicalLeafSize
        {
            get { return Resources.Select(e => e.PhysicalChunkSize).DefaultIfEmpty(0UL).Min(); }
        }

        private IEnumerable<PackEntry> Resources
        {
            get { return _entries.Where(e => e.IsResource); }
        }

        /// <summary>
        /// Opens the archive and reads its tables.
        /// </summary>
        /// <returns>
        /// True if the file is an RPF7 archive with plain tables; otherwise, false.
        /// </returns>
        public bool Load(string path)
        {
            // The pack file owns the open file from here on, so Dispose closes it on every failure.
            Dispose();
            _stream = File.OpenRead(path);
            byte[] header = Read(_stream, 0, 16);
            if (header == null || BitConverter.ToUInt32(header, 0) != Magic)
            {
                Dispose();
                return false;
            }

            uint encryption = BitConverter.ToUInt32(header, 12);
            int count = BitConverter.ToInt32(header, 4);
            byte[] table = Read(_stream, 16, count * 16);
            byte[] names = Read(_stream, 16 + (count * 16), BitConverter.ToInt32(header, 8));
            if ((encryption != 0 && encryption != OpenEncryption) || count < 1 || table == null || names == null)
            {
                Dispose();
                return false;
            }

            List<PackEntry> entries = new List<PackEntry>();
            for (int i = 0; i < count; i++)
            {
                PackEntry entry = new PackEntry((uint)i, table, i * 16);
                int end = Array.IndexOf(names, (byte)0, (int)entry.NameOffset);
                entry.Name = Encoding.UTF8.GetString(names, (int)entry.NameOffset, end - (int)entry.NameOffset);
                entries.Add(entry);
            }

            // Each directory hands its own path on to its children, starting from the root.
            entries[0].Path = String.Empty;
            Queue<PackEntry> directories = new Queue<PackEntry>();
            directories.Enqueue(entries[0]);
            while (directories.Count != 0)
            {
                PackEntry directory = directories.Dequeue();
                string folder = directory.Index == 0 ? String.Empty : directory.FullPath;
                for (uint i = directory.FirstChild; i < directory.FirstChild + directory.ChildCount; i++)
                {
                    PackEntry child = entries[(int)i];
                    if (child.Path == null)
                    {
                        child.Path = folder;
                        if (child.IsDirectory)
                        {
                            directories.Enqueue(child);
                        }
                    }
                }
            }

            _entries = entries;
            EncryptionKey = encryption;
            return true;
        }

        /// <summary>
        /// Extracts the data of the file or resource at the specified path.
        /// </summary>
        /// <returns>
        /// The data, inflated where it is deflated; null when there is no such file or resource,
        /// or when it is encrypted.
        /// </returns>
        public byte[] Extract(string path)
        {
            string wanted = path.Replace('\\', '/');
            PackEntry entry = Entries.FirstOrDefault(e => !e.IsDirectory && e.Path != null && e.FullPath == wanted);
            if (_stream == null || entry == null || entry.IsEncrypted)
            {
                return null;
            }

            if (entry.IsResource || entry.DiskSize == 0)
            {
                return Read(_stream, entry.DataOffset, (int)entry.ConsumedSize);
            }

            byte[] data = new byte[entry.UncompressedSize];
            using (DeflateStream inflater = new DeflateStream(
                new MemoryStream(Read(_stream, entry.DataOffset, (int)entry.DiskSize)), CompressionMode.Decompress))
            {
                int done = 0;
                int read;
                while (done < data.Length && (read = inflater.Read(data, done, data.Length - done)) > 0)
                {
                    done += read;
                }
            }

            return data;
        }

        public void Dispose()
        {
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }

            _entries = new List<PackEntry>();
            EncryptionKey = 0;
        }

        /// <summary>
        /// Reads the specified number of bytes at the offset; null when the file is too short.
        /// </summary>
        private static byte[] Read(Stream stream, long offset, int length)
        {
            byte[] buffer = new byte[Math.Max(length, 0)];
            stream.Position = offset;
            int done = 0;
            int read;
            while (done < buffer.Length && (read = stream.Read(buffer, done, buffer.Length - done)) > 0)
            {
                done += read;
            }

            return length < 0 || done < buffer.Length ? null : buffer;
        }
    }
}
