/*
 * Holds fixed signature values that mark zip records; the Int32 ones come from unchecked casts
 * that keep only each literal's low 32 bits.
 */
using System;

namespace Ionic.Utils.Zip
{
    class ZipConstants
    {
        public const UInt32 EndOfCentralDirectorySignature = 0x06054b50;
        public const Int32 ZipEntrySignature = unchecked((Int32)0xFFFFFFFF04034b50);
        public const Int32 ZipEntryDataDescriptorSignature = unchecked((Int32)0xFFFFFFFF08084b50);
        public const Int32 ZipDirEntrySignature = unchecked((Int32)0xFFFFFFFF02014b50);
        public ZipConstants() { }
    }
}
