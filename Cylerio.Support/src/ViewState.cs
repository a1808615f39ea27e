/*
 * Stores a string-keyed dictionary of objects by copying it into two parallel arrays in SData and
 * writing them with BinaryFormatter. When UseCompression is set, the bytes pass through a deflate
 * stream. Deserialize reverses the same steps. Both methods close the stream they are given, and
 * every stored value must itself be serializable for the write to succeed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.IO;

namespace Cylerio.Support
{
    [Serializable]
    public class ViewState
    {
        public ViewState()
        {
            State = new Dictionary<string, object>();
        }

        public Dictionary<string, object> State { get; set; }

        /// <summary>
        /// Whether the state file is deflated; a file is read back with the setting it was written with.
        /// </summary>
        public static bool UseCompression { get; set; } = true;

        public static void Serialize(Stream writer, ViewState state)
        {
            Stream stream = UseCompression ? new DeflateStream(writer, CompressionMode.Compress) : writer;
            BinaryFormatter formatter = new BinaryFormatter();
            // Simple style records assembly names without version details, so a file written by
            // one build can be read by another.
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            SData s = new SData();
            // Each key and its value go at the same index, which Deserialize relies on to pair
            // them.
            s.Keys = new string[state.State.Count];
            s.Values = new object[state.State.Count];

            int i = 0;
            foreach(string key in state.State.Keys) 
            {
                s.Keys[i] = key;
                s.Values[i] = state.State[key];
                ++i;
            }

            formatter.Serialize(stream, s);
            // Closing finishes the deflate output and also closes the stream that was passed in.
            stream.Close();
        }

        public static ViewState Deserialize(Stream reader)
        {
            // Must match the UseCompression setting the file was written with.
            Stream stream = UseCompression ? new DeflateStream(reader, CompressionMode.Decompress) : reader;

            ViewState viewState = new ViewState();
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            SData s = (SData)formatter.Deserialize(stream);
            stream.Close();

            int i = 0;
            foreach (string key in s.Keys)
            {
                // Add throws if a key repeats.
                viewState.State.Add(key, s.Values[i]);
                ++i;
            }

            return viewState;
        }

        /// <summary>
        /// Marked Serializable so that BinaryFormatter can write this type.
        /// </summary>
        [Serializable]
        public class SData
        {
            public SData()
            {
            }

            public string[] Keys { get; set; }

            public object[] Values { get; set; }
        }
    }
}
