/*
 * Keeps a set of encoded frame images in memory, keyed by frame number, and saves or loads the set
 * as one LZMA-compressed file. A session begins with StartSession or Read, which create the
 * dictionary. EncodeFrame fills it, possibly from several threads, GetFrameImage decodes one entry
 * into a Bitmap, Write stores the set, and EndSession drops it. Until a session begins the
 * dictionary is null, so EncodeFrame, GetFrameImage and Write fail.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using LZMALib;
using SevenZip;

namespace Jalrerel.Libraries.Testing.CPU
{
    public class JLSVideo
    {
        /// <summary>
        /// Holds each frame's bytes exactly as EncodeFrame read them; they are decoded only in
        /// GetFrameImage.
        /// </summary>
        Dictionary<int, byte[]> frames;

        int frameCount;

        public int FrameCount
        {
            get
            {
                return frameCount;
            }
            private set
            {
                this.frameCount = value;
            }
        }

        public void StartSession(int frameCount, int width, int height)
        {
            FrameCount = frameCount;
            // Starting a session discards frames from any earlier session or Read.
            frames = new Dictionary<int, byte[]>();
        }

        public void EncodeFrame(Stream frame, int frameNumber)
        {
            byte[] data;
            // The lock lets frames be added from several threads at once. A repeated frame number
            // throws from Dictionary.Add. The bytes from the stream's current position to its end
            // are read, however many reads that takes.
            lock (frames)
            {
                data = NETXPF.Library.IOUtils.ReadFully(frame);
                frames.Add(frameNumber, data);
            }
        }

        public Bitmap GetFrameImage(int frameNumber)
        {
            Bitmap img = null;

            byte[] data;
            // A frame number that was never added throws KeyNotFoundException.
            data = frames[frameNumber];

            // The stream is not disposed because a Bitmap built from a stream needs that stream to
            // stay open for the image's lifetime.
            MemoryStream ms = new MemoryStream();
            ms.Write(data, 0, data.Length);
            ms.Position = 0;

            img = new Bitmap(ms);
            return img;
        }

        public void Write(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Layout before compression is a 4-byte frame count, then for each frame its
                    // 4-byte number, its 4-byte length and its bytes; ReadStream parses the same
                    // layout. Two frames of 100 and 200 bytes give 4 + (8+100) + (8+200) = 320
                    // bytes.
                    ms.Write(BitConverter.GetBytes(frames.Count), 0, 4);
                    foreach (int frameNum in frames.Keys)
                    {
                        ms.Write(BitConverter.GetBytes(frameNum), 0, 4);
                        ms.Write(BitConverter.GetBytes(frames[frameNum].Length), 0, 4);
                        ms.Write(frames[frameNum], 0, frames[frameNum].Length);
                    }

                    // Rewinds so compression reads the whole buffer from the start.
                    ms.Position = 0;

                    LZMA.Compress(ms, fs, null);
                }
            }
        }

        public void ReadStream(Stream strm)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                //read and decompress
                LZMA.Decompress(strm, ms, null);

                ms.Position = 0;
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int storedFrameCount = br.ReadInt32();
                    // FrameCount is taken from the file and replaces any value set by
                    // StartSession.
                    FrameCount = storedFrameCount;
                    frames = new Dictionary<int, byte[]>();

                    for (int i = 0; i < storedFrameCount; i++)
                    {
                        int frameNum = br.ReadInt32();
                        int dataLen = br.ReadInt32();
                        frames.Add(frameNum, br.ReadBytes(dataLen));
                    }
                }
            }
        }

        public void Read(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                ReadStream(fs);
            }
        }

        public void EndSession()
        {
            FrameCount = 0;
            frames = null;
        }
    }
}
