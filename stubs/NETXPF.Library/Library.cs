// Stand-in for NETXPF.Library, an outside utility library that no package registry serves.
// Written from the project's own calls: only the members the project uses, each doing its work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace NETXPF.Library
{
    /// <summary>
    /// The collection the project's data model and commands use; it is the framework's
    /// observable collection, serializable with both XmlSerializer and BinaryFormatter.
    /// </summary>
    [Serializable]
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public ObservableCollection() { }
        public ObservableCollection(IEnumerable<T> items) : base(items) { }
        public ObservableCollection(List<T> items) : base(items) { }
    }

    public static class ProcessLaunch
    {
        /// <summary>Opens a web address (or a folder) with the shell.</summary>
        public static void Web(string url)
        {
            Start(url);
        }

        /// <summary>Starts a program or opens a document; null where it cannot be started.</summary>
        public static Process Start(string fileName, string arguments = "")
        {
            try
            {
                return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class AssemblyUtils
    {
        /// <summary>Reads the link time that the compiler wrote into the file's PE header.</summary>
        public static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            const int peHeaderOffset = 60, linkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            using (Stream s = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                s.Read(b, 0, b.Length);
            int i = BitConverter.ToInt32(b, peHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + linkerTimestampOffset);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
        }
    }

    public static class Encryption
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("NETXPF.Library");

        /// <summary>
        /// AES with a key and IV derived from the passphrase. A wrong passphrase or damaged data
        /// throws CryptographicException.
        /// </summary>
        public static byte[] Decrypt(string passphrase, byte[] data)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(passphrase, Salt, 1000))
            using (Aes aes = Aes.Create())
            {
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
                using (ICryptoTransform t = aes.CreateDecryptor())
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    public static class SortUtils
    {
        /// <summary>Compares objects by the value of one named property.</summary>
        public class PropertyComparer<T> : IComparer<T>, IComparer
        {
            public PropertyComparer() { }
            public PropertyComparer(string propertyName) { PropertyName = propertyName; }

            public string PropertyName { get; set; }
            public bool Reversed { get; set; }

            /// <summary>The index arguments where the property is an indexer ("Item").</summary>
            public object[] PropertyIndexers { get; set; }

            public int Compare(T x, T y)
            {
                int r = Comparer.Default.Compare(Value(x, PropertyName, PropertyIndexers), Value(y, PropertyName, PropertyIndexers));
                return Reversed ? -r : r;
            }

            int IComparer.Compare(object x, object y)
            {
                return Compare((T)x, (T)y);
            }
        }

        internal static object Value(object o, string property, object[] indexers = null)
        {
            return o == null ? null : o.GetType().GetProperty(property).GetValue(o, indexers);
        }

        /// <summary>A sorted copy; a null comparer keeps the order.</summary>
        public static T[] SortedArray<T>(IEnumerable<T> items, PropertyComparer<T> comparer)
        {
            List<T> list = new List<T>(items);
            if (comparer != null)
            {
                // A stable sort, so equal items keep their order.
                T[] ordered = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(list, x => x, comparer));
                return ordered;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Only the items whose properties named in paths equal the matching values, sorted.
        /// </summary>
        public static T[] SortedArray<T>(IEnumerable<T> items, PropertyComparer<T> comparer, string[] paths, object[] values)
        {
            List<T> kept = new List<T>();
            foreach (T item in items)
            {
                bool match = true;
                for (int i = 0; i < paths.Length && match; i++)
                    match = Equals(Value(item, paths[i]), values[i]);
                if (match)
                    kept.Add(item);
            }
            return SortedArray(kept, comparer);
        }
    }

    public static class Format
    {
        /// <summary>The value rounded to the given number of significant digits.</summary>
        public static string FormatSigDigits(double value, int digits)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
                return value.ToString(CultureInfo.CurrentCulture);
            int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value))) + 1;
            int decimals = Math.Max(0, digits - magnitude);
            double scale = Math.Pow(10, magnitude - digits);
            double rounded = decimals > 0 ? Math.Round(value, Math.Min(decimals, 15)) : Math.Round(value / scale) * scale;
            return rounded.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        /// <summary>A byte count in B, KB, MB, GB or TB, to the given significant digits.</summary>
        public static string FormatSize(long bytes, int digits)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int u = 0;
            while (Math.Abs(size) >= 1024 && u < units.Length - 1)
            {
                size /= 1024;
                u++;
            }
            return FormatSigDigits(size, digits) + " " + units[u];
        }
    }

    public static class Parallel
    {
        /// <summary>Runs the body for every item at once and returns when all are done.</summary>
        public static void ForEach<T>(IEnumerable<T> items, Action<T> body)
        {
            System.Threading.Tasks.Parallel.ForEach(items, body);
        }

        /// <summary>Runs the body for every index from fromInclusive to toExclusive, and waits.</summary>
        public static void For(int fromInclusive, int toExclusive, Action<int> body)
        {
            System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, body);
        }

        /// <summary>Runs the work on a background thread and returns at once.</summary>
        public static void Background(Action<object> work, object state = null)
        {
            Thread t = new Thread(o => work(o)) { IsBackground = true };
            t.Start(state);
        }
    }

    public static class IOUtils
    {
        /// <summary>Reads a stream to its end.</summary>
        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public static class StringExtensions
    {
        /// <summary>The string without the characters that XML 1.0 cannot hold.</summary>
        public static string CleanInvalidXmlChars(this string text)
        {
            if (text == null)
                return null;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
                if (c == 0x9 || c == 0xA || c == 0xD || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD) || char.IsSurrogate(c))
                    sb.Append(c);
            return sb.ToString();
        }
    }
}
