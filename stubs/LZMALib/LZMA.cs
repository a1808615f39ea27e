// Stand-in for LZMALib / SevenZip, the outside LZMA library that JLSVideo calls, which no registry
// serves. Only LZMA.Compress and LZMA.Decompress; the coding is handed on to SharpCompress. The
// stream is the .lzma layout: 5 property bytes, the 8-byte uncompressed length, then the data.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip
{
    /// <summary>Progress of a coding run, in bytes read and written.</summary>
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}

namespace LZMALib
{
    public static class LZMA
    {
        /// <summary>Compresses the rest of input into output.</summary>
        public static void Compress(Stream input, Stream output, SevenZip.ICodeProgress progress)
        {
            MemoryStream data = new MemoryStream();
            input.CopyTo(data);
            MemoryStream packed = new MemoryStream();
            byte[] properties;
            using (LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(), false, packed))
            {
                encoder.Write(data.GetBuffer(), 0, (int)data.Length);
                properties = encoder.Properties;
            }
            output.Write(properties, 0, properties.Length);
            output.Write(BitConverter.GetBytes(data.Length), 0, 8);
            byte[] body = packed.ToArray();
            output.Write(body, 0, body.Length);
            if (progress != null)
                progress.SetProgress(data.Length, body.Length + 13);
        }

        /// <summary>Decompresses an LZMA stream from input into output.</summary>
        public static void Decompress(Stream input, Stream output, SevenZip.ICodeProgress progress)
        {
            byte[] header = new byte[13];
            if (input.Read(header, 0, 13) != 13)
                throw new InvalidDataException("The LZMA header is incomplete.");
            byte[] properties = new byte[5];
            Array.Copy(header, properties, 5);
            long length = BitConverter.ToInt64(header, 5);
            // Not disposed: that would close the caller's input stream.
            LzmaStream decoder = new LzmaStream(properties, input, -1, length);
            decoder.CopyTo(output);
            if (progress != null)
                progress.SetProgress(input.Position, length);
        }
    }
}
