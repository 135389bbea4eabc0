// Stand-in for LORVIVIO.ManagedRage's PackEntry, a native wrapper that cannot be had: one entry of
// an unencrypted RPF7 archive, as ../shared/rpf7-standin.md sets it out.
using System;

namespace LORVIVIO.ManagedRage
{
    public class PackEntry : IDisposable
    {
        private const uint DirectoryMarker = 0x7FFFFF00;
        private const uint ResourceBlockFlag = 0x800000;
        private static readonly int[] PageShifts = { 4, 5, 7, 11, 17, 24, 25, 26, 27 };
        private static readonly int[] PageBits = { 1, 2, 4, 6, 7, 1, 1, 1, 1 };
        private static readonly uint[] PageChunks = { 256, 128, 64, 32, 16, 8, 4, 2, 1 };

        internal PackEntry(uint index, byte[] table, int at)
        {
            Index = index;
            IsDirectory = BitConverter.ToUInt32(table, at + 4) == DirectoryMarker;
            if (IsDirectory)
            {
                NameOffset = BitConverter.ToUInt32(table, at);
                FirstChild = BitConverter.ToUInt32(table, at + 8);
                ChildCount = BitConverter.ToUInt32(table, at + 12);
                return;
            }

            ulong packed = BitConverter.ToUInt64(table, at);
            uint block = (uint)(packed >> 40);
            NameOffset = (uint)(packed & 0xFFFF);
            DiskSize = (uint)((packed >> 16) & 0xFFFFFF);
            IsResource = (block & ResourceBlockFlag) != 0;
            IsFile = !IsResource;
            DataOffset = (long)(block & ~ResourceBlockFlag) * 512;
            uint first = BitConverter.ToUInt32(table, at + 8);
            uint second = BitConverter.ToUInt32(table, at + 12);
            if (IsFile)
            {
                UncompressedSize = first;
                IsEncrypted = second != 0;
                ConsumedSize = DiskSize == 0 ? first : DiskSize;
                return;
            }

            ConsumedSize = DiskSize;
            Version = (int)((first >> 28) * 16 + (second >> 28));
            VirtualChunkSize = ChunkSize(first);
            VirtualChunkCount = ChunkCount(first, false);
            VirtualSize = VirtualChunkSize * ChunkCount(first, true);
            PhysicalChunkSize = ChunkSize(second);
            PhysicalChunkCount = ChunkCount(second, false);
            PhysicalSize = PhysicalChunkSize * ChunkCount(second, true);
            UncompressedSize = (uint)(VirtualSize + PhysicalSize);
        }

        public uint Index { get; private set; }

        public string Name { get; internal set; }

        public string Path { get; internal set; }

        public bool IsDirectory { get; private set; }

        public bool IsFile { get; private set; }

        public bool IsResource { get; private set; }

        public uint FileOffset { get { return (uint)DataOffset; } }

        public uint ConsumedSize { get; private set; }

        public uint UncompressedSize { get; private set; }

        public int Version { get; private set; }

        public ulong VirtualChunkSize { get; private set; }

        public ulong VirtualChunkCount { get; private set; }

        public ulong VirtualSize { get; private set; }

        public ulong PhysicalChunkSize { get; private set; }

        public ulong PhysicalChunkCount { get; private set; }

        public ulong PhysicalSize { get; private set; }

        /// <summary>
        /// Gets the folder path and the name, joined by /.
        /// </summary>
        internal string FullPath
        {
            get { return Path.Length == 0 ? Name : Path + "/" + Name; }
        }

        internal uint NameOffset { get; private set; }

        internal uint FirstChild { get; private set; }

        internal uint ChildCount { get; private set; }

        internal uint DiskSize { get; private set; }

        internal long DataOffset { get; private set; }

        internal bool IsEncrypted { get; private set; }

        /// <summary>
        /// The entry holds nothing of its own to release; the pack file owns the open file.
        /// </summary>
        public void Dispose()
        {
        }

        private static ulong ChunkSize(uint flags)
        {
            return 0x200UL << (int)(flags & 0xF);
        }

        /// <summary>
        /// Sums the page counts of the flags, each page weighted by its chunks when asked.
        /// </summary>
        private static ulong ChunkCount(uint flags, bool weighted)
        {
            ulong total = 0;
            for (int i = 0; i < PageShifts.Length; i++)
            {
                ulong pages = (flags >> PageShifts[i]) & ((1u << PageBits[i]) - 1);
                total += weighted ? pages * PageChunks[i] : pages;
            }

            return total;
        }
    }
}
