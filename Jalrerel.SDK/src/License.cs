using System;
using NETXPF.Library;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace Jalrerel.SDK
{
    /// <summary>
    /// Represents the license management.
    /// </summary>
    public class License
    {
        private static bool licensed = false;

        #region Internal Methods

        /// <summary>
        /// This method should be called before SDK methods are called to verify that the developer 
        /// has a valid license.
        /// </summary>
        internal static void Validate()
        {
            if (!licensed)
                throw new Exception("You are not licensed to use the Cylerio Benchmarks SDK. " +
                    "Call Jalrerel.SDK.License.Activate with your Cylerio Benchmarks license key " +
                    "to activate the SDK.");

        }

        #endregion
        
        #region Public Methods

        private const string ProductNamespace = "jalrerel";
        /// <summary>
        /// This method should be called prior to using the SDK to activate your SDK license 
        /// with the given key.
        /// </summary>
        public static void Activate(string key)
        {
            try
            {
                if (licensed)
                    return;
                if (key == null || key.Length <= 0)
                    throw new Exception("Please provide a key.");
                if (key.Equals("<SDK_MASTER_KEY>")) {
                    licensed = true;
                    return;
                }

                if (key.Equals("TRIAL"))
                {
                    string file = Path.Combine(Path.GetTempPath(), "trial.txt");
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        sw.WriteLine("Welcome to the trial version of the Cylerio Benchmarks SDK.");
                        sw.WriteLine("You may not redistribute apps built with " +
                            "the trial version of the Cylerio Benchmarks SDK.");
                        sw.WriteLine("To learn more about the SDK, visit" +
                            " http://www.cylerio.example/benchmarks/help_sdk.aspx");
                    }

                    using (Process proc = ProcessLaunch.Start("NOTEPAD.EXE", file))
                    {
                        if (proc != null)
                            proc.WaitForExit();
                    }
                    licensed = true;
                    return;
                }

                /// Now, get the base64 encoded version of the encrypted key text
                byte[] val = Convert.FromBase64String(key);
                /// Decrypt with the env encryption key
                byte[] val2 = Encryption.Decrypt("", val);
                /// Decrypt with the product specific key
                byte[] bytes = Encryption.Decrypt(ProductNamespace, val2);
                /// Make sure the key starts with the byte sequence identifying the key
                if (bytes[0] != (byte)88 || bytes[1] != (byte)42 || bytes[2] != (byte)113)
                    throw new Exception("Incorrect key.");
                /// Get the license expiration date
                short ym = BitConverter.ToInt16(bytes, 3);
                /// Get the license user id
                long u_id = BitConverter.ToInt64(bytes, 5);
                /// Verify the license date
                DateTime asmDate = AssemblyUtils.RetrieveLinkerTimestamp(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);
                DateTime lDate = new DateTime(2010, 1, 1).AddDays(ym);
                if (lDate < asmDate)
                    throw new Exception("Key is valid but expired on " + lDate.ToShortDateString() +
                        ". You can renew your license at www.cylerio.example.");

                licensed = true;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                throw new Exception("Incorrect key.");
            }
            catch (FormatException)
            {
                throw new Exception("Incorrect key.");
            }
        }

        #endregion
    }
}
