/*
 * Computes the standard reflected CRC-32 of a stream, optionally copying every byte it reads to a
 * second stream. The constructor fills a 256-entry lookup table from polynomial 0xEDB88320.
 * GetCrc32AndCopy reads the input in 8192-byte blocks, folds each byte into the running value
 * through that table, and counts the bytes, which TotalBytesRead then reports until the next call.
 */
using System.IO;

namespace Ionic.Utils.Zip
{
    public class CRC32
    {
        private const int BUFFER_SIZE = 8192;
        private uint[] crc32Table;


        private int _TotalBytesRead;
        public int TotalBytesRead
        {
            get
            {
                return _TotalBytesRead;
            }
        }


        public uint GetCrc32(System.IO.Stream input)
        {
            return GetCrc32AndCopy(input, null);
        }


        public uint GetCrc32AndCopy(System.IO.Stream input, System.IO.Stream output)
        {
            uint crc32Result;
            crc32Result = 0xFFFFFFFF;
            byte[] buffer = new byte[BUFFER_SIZE];
            int readSize = BUFFER_SIZE;

            _TotalBytesRead = 0;
            int count = input.Read(buffer, 0, readSize);
            if (output != null) output.Write(buffer, 0, count);
            _TotalBytesRead += count;
            while (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    // One table-driven step: the low byte of the running CRC XOR the input byte
                    // picks a table entry, which is XORed into the CRC shifted right by eight
                    // bits.
                    crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                }
                count = input.Read(buffer, 0, readSize);
                if (output != null) output.Write(buffer, 0, count);
                _TotalBytesRead += count;
            }

            // Starting from 0xFFFFFFFF and inverting at the end gives the usual CRC-32; empty
            // input leaves the value at 0xFFFFFFFF, so the result is 0.
            return ~crc32Result;
        }


        public CRC32()
        {
            unchecked
            {
                uint dwPolynomial = (uint)0xEDB88320;
                uint i, j;

                crc32Table = new uint[256];

                uint dwCrc;
                for (i = 0; i < 256; i++)
                {
                    // Each entry is the remainder of the single byte value i after eight
                    // shift-and-XOR steps, so one table lookup replaces eight bit steps per input
                    // byte.
                    dwCrc = i;
                    for (j = 8; j > 0; j--)
                    {
                        if ((dwCrc & 1) == 1)
                        {
                            dwCrc = (dwCrc >> 1) ^ dwPolynomial;
                        }
                        else
                        {
                            dwCrc >>= 1;
                        }
                    }
                    crc32Table[i] = dwCrc;
                }
            }
        }
    }
}
