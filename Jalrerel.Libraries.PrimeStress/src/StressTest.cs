using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Jalrerel.Libraries.PrimeStress
{
    /// <summary>
    /// Provides access to stress test C++ library wrapper
    /// </summary>
    public class StressTest
    {
        #region External Methods
        [DllImport("kernel32.dll", EntryPoint="LoadLibraryEx", SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string dllFilePath, IntPtr hFile, UInt32 dwFlags);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary( IntPtr dllPointer );

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(
            IntPtr dllPointer,
            string functionName );

        #endregion

        #region Events
        public delegate void OutputEvent( int threadNum, string output );
        public static event OutputEvent Output;
        #endregion

        #region C++ Wrapper "API"
        private delegate void OutputCallback( int threadNum, IntPtr outputBuffer );
        
        private delegate void setOutputDelegate( OutputCallback statusChangedProc );
        private delegate int primeTortureTest( int numWorkers );
        private delegate void stopTortureTest();
        private delegate int workerThreadsActive( );        
        #endregion

        #region Fields
        /// <summary>
        /// Held in a static field so the delegate handed to native code stays reachable; if it were
        /// collected, native calls into the stale function pointer would crash.
        /// </summary>
        static OutputCallback outCallback = new OutputCallback(OutputGenerated);
        static IntPtr dllHandle = IntPtr.Zero;
        #endregion

        #region Methods

        /// <summary>
        /// Loads a native win32 DLL and its dependencies.
        /// </summary>
        /// <param name="dllFilePath">The native DLL's absolute path</param>
        /// <returns>The pointer to the loaded library.</returns>
        /// <exception cref="ApplicationException">When the library or one of its dependencies cannot be found.</exception>
        private static IntPtr LoadWin32Library(string dllFilePath)
        {
            // Flags of zero give the standard LoadLibrary search behaviour for the library's
            // dependencies.
            IntPtr libraryPointer = LoadLibraryEx(dllFilePath, IntPtr.Zero, 0);

            if (libraryPointer == IntPtr.Zero)
            {
                int error = Marshal.GetLastWin32Error();
                throw new ApplicationException(String.Format("There was an error during dll loading : {0}, error - {1}", dllFilePath, error));
            }
            return libraryPointer;
        }

        /// <summary>
        /// Invokes a function in a loaded DLL
        /// </summary>
        /// <param name="dll">DLL handle</param>
        /// <param name="entryPoint">The entry point of the dll</param>
        /// <param name="func">The function's delegate type</param>
        /// <param name="args">Arguments that will be passed to the method </param>
        /// <exception cref="Exception">When the DLL is invalid/not loaded</exception>
        /// <returns>An object containing the return type of the function</returns>
        private static object PInvoke(IntPtr dll, String entryPoint, Type func, Object[] args)
        {
            // Guards calls made before StartTest has loaded the library.
            if (dll.Equals(IntPtr.Zero))
            {
                throw new Exception("DLL handle is invalid. Test should be started first.");
            }
            // The entry point is looked up on every call rather than cached.
            IntPtr procedureHandle = GetProcAddress(dll, entryPoint);
            Delegate mappedDelegate = Marshal.GetDelegateForFunctionPointer(procedureHandle, func);
            return mappedDelegate.DynamicInvoke(args);
        }

        /// <summary>
        /// Gets the path to the DLL.
        /// DLLs are stored in '%LOCALAPPDATA%\[module name].[version]_[bitness]_[linker timestamp]\PrimeStress.dll'
        /// </summary>
        /// <returns>The string representation of the DLL file path</returns>
        private static string GetDLLPath()
        {
            string parentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The folder name includes bitness and linker timestamp so that 32-bit and 64-bit
            // processes, and different builds of this assembly, never share or overwrite one
            // another's extracted library.
            string storePathName = Path.Combine(parentDirectory, System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name + "." +
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + "_" + (IntPtr.Size * 8) + "_" +
                NETXPF.Library.AssemblyUtils.RetrieveLinkerTimestamp(System.Reflection.Assembly.GetExecutingAssembly().Location).ToFileTimeUtc());
            if (!Directory.Exists(storePathName))
            {
                Directory.CreateDirectory(storePathName);
            }
            return Path.Combine(storePathName, "PrimeStress.dll");
        }

        /// <summary>
        /// Initializes the library and saves the native library to the path given by GetDLLPath
        /// </summary>
        private static void Initialize()
        {
            string dllPath = GetDLLPath();

            // An existing file is reused as is; a file left by an earlier run of the same build is
            // loaded without being rewritten.
            if (!File.Exists(dllPath))
            {
                byte[] buffer;
                // The embedded resource is chosen by pointer size, e.g. 8 bytes gives Win64,
                // because a process can only load a library of its own bitness.
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(String.Format("Jalrerel.Libraries.PrimeStress.Win{0}.PrimeStress.dll", IntPtr.Size * 8)))
                {
                    buffer = NETXPF.Library.IOUtils.ReadFully(stream);
                }

                using(FileStream fs = new FileStream(dllPath, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
            }

            dllHandle = LoadWin32Library(dllPath);
            // The exit handler is registered only after a successful load, and StartTest only
            // calls Initialize while the handle is zero, so the handler is added once per load.
            if (dllHandle != IntPtr.Zero)
            {
                AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);
            }
        }

        /// <summary>
        /// Unload native library on process exit.
        /// </summary>
        static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            if (!dllHandle.Equals(IntPtr.Zero))
            {
                // Running workers execute the library's code, so they are stopped and awaited
                // before it is released.
                StopTest();
                while (WorkerThreadsActive > 0)
                    System.Threading.Thread.Sleep(10);
                // The library is released before its file is deleted, because a loaded module's
                // file cannot be removed.
                FreeLibrary(dllHandle);

                string dllPath = GetDLLPath();
                try
                {
                    File.Delete(dllPath);
                    // Only the directory is removed, which succeeds just when it holds no other files.
                    Directory.Delete(Path.GetDirectoryName(dllPath));
                }
                // Another process of the same build may still have the library loaded.
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }

                dllHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Starts the test.
        /// </summary>
        /// <param name="numWorkers">The number of worker threads to execute.</param>
        /// <returns>The number of worker threads that were kicked off.</returns>
        public static int StartTest( int numWorkers )
        {
            // Loading happens lazily on the first start; StopTest and WorkerThreadsActive throw
            // through PInvoke until a test has been started.
            if( dllHandle.Equals( IntPtr.Zero ) )
            {
                Initialize();
            }
            // The callback is registered before starting so output from the first worker is not
            // lost.
            PInvoke( dllHandle, "setOutputDelegate", typeof( setOutputDelegate ), new Object[] { outCallback } );
            
            return (Int32)PInvoke( dllHandle, "primeTortureTest", typeof( primeTortureTest ), new Object[] { numWorkers } );
        }

        /// <summary>
        /// Stops all the test threads from executing.
        /// </summary>
        public static void StopTest()
        {
            PInvoke( dllHandle, "stopTortureTest", typeof( stopTortureTest ), null );
        }

        /// <summary>
        /// Called by the C Unmanaged code for output and status.
        /// </summary>
        private static void OutputGenerated(int threadNum, IntPtr outputBuffer)
        {
            // The native side passes ownership of a BSTR, so it is copied into a managed string
            // first and then freed here; reading after the free would touch released memory.
            string outputString = Marshal.PtrToStringBSTR(outputBuffer);

            Marshal.FreeBSTR(outputBuffer);

            // Output may be raised on native worker threads, so subscribers run off the caller's
            // thread.
            OutputEvent output = Output;
            if (output != null)
            {
                output(threadNum, outputString);
            }
        }

        /// <summary>
        /// Gets the number of active worker threads
        /// </summary>
        public static int WorkerThreadsActive
        {
            get
            {
                return (int)PInvoke(dllHandle, "workerThreadsActive", typeof(workerThreadsActive), null);
            }
        }
        #endregion
    }
}
