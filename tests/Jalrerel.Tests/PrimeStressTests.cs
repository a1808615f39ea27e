/*
 * Checks that starting the prime stress test first writes PrimeStress.dll to a per-user folder
 * named after the library's version, the process bitness and the link time, and that the file is
 * built for this process's architecture.
 */
using System;
using System.IO;
using System.Reflection;
using Jalrerel.Libraries.PrimeStress;
using Xunit;

namespace Jalrerel.Tests
{
    public class PrimeStressTests
    {
        [Fact]
        public void StartExtractsTheNativeLibraryForThisProcessBitness()
        {
            Assembly lib = typeof(StressTest).Assembly;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "PrimeStressLib.dll." + lib.GetName().Version.ToString(2) + "_" + (IntPtr.Size * 8) + "_" +
                NETXPF.Library.AssemblyUtils.RetrieveLinkerTimestamp(lib.Location).ToFileTimeUtc());
            string dll = Path.Combine(folder, "PrimeStress.dll");
            // The old copy is deleted, so the file read below must come from this run's
            // extraction.
            if (File.Exists(dll))
                File.Delete(dll);

            // Loading it needs Windows; the extraction comes first.
            Assert.ThrowsAny<Exception>(() => StressTest.StartTest(1));

            byte[] image = File.ReadAllBytes(dll);
            // Offset 60 of a PE image holds the offset of the PE header, and the machine field
            // sits 4 bytes past it.
            int pe = BitConverter.ToInt32(image, 60);
            ushort machine = BitConverter.ToUInt16(image, pe + 4);
            Assert.Equal(IntPtr.Size == 8 ? 0x8664 : 0x14c, machine);
        }
    }
}
