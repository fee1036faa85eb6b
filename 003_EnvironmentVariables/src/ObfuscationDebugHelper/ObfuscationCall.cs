/*
 * Finds an SDK assembly by searching upward from the startup folder, loads it in the constructor
 * and keeps a reflected decode method that DecodeString calls. When no assembly or method is
 * found, decodeMethod stays null, IsSDKAvailable reports false and decoding returns its input
 * unchanged.
 */
using System;
using System.IO;
using System.Reflection;

namespace ObfuscationDebugHelper
{
    internal sealed class ObfuscationCall
    {
        private MethodInfo decodeMethod;

        public ObfuscationCall()
        {
            string path = crawlForSmartAssemblySDK();
            if (path != null)
            {
                try
                {
                    // If the type is missing, GetType returns null and GetMethod throws; the empty
                    // catch absorbs that and any load failure, leaving decodeMethod null.
                    var DLLAssembly = Assembly.LoadFile(path);

                    Type DecoderClass = DLLAssembly.GetType("SmartAssembly.SDK.Helpers");
                    decodeMethod = DecoderClass.GetMethod("DecodeStackTrace");
                }
                catch { }
            }
        }

        private string decodeString(string encoded)
        {
            if (decodeMethod == null)
            {
                return encoded;
            }
            // Invoked with a null target, so the reflected method must be static and take one
            // string.
            return (string)decodeMethod.Invoke(null, new object[] { encoded });
        }

        public bool IsSDKAvailable
        {
            get { return decodeMethod != null; }
        }

        public string DecodeString(string encoded)
        {
            string decodedString = this.decodeString(encoded);
            // Decoded text starting with this prefix becomes a TimeoutException, which the static
            // helper catches and treats as a reason to stop decoding.
            if(decodedString.StartsWith("Unable to connect to the SQL database:"))
            {
                throw new TimeoutException("Unable to connect to the SQL database");
            }
            return decodedString;
        }

        // Since compiler places the SDK file in some versions subfolders,
        // use this method to crawl upwards reccursively and find the SDK dll
        private string crawlForSmartAssemblySDK(string folder = null)
        {
            if(folder == null)
            {
                folder = EnvironmentVariables.FileUtil.getStartupPath();
            }

            var di = new DirectoryInfo(folder);

            var sdkDir = folder + "/bgslibs";
            // A bgslibs folder without the DLL ends the search with null instead of trying higher
            // folders; the climb otherwise stops at the root, where Parent is null.
            if (Directory.Exists(sdkDir))
            {
                var sdkdllPath = sdkDir + "/NET/RedGate/SmartAssembly.SDK.dll";
                if (File.Exists(sdkdllPath))
                {
                    return sdkdllPath;
                }
                else
                {
                    return null;
                }
            }
            else if (di.Parent != null)
            {
                return crawlForSmartAssemblySDK(di.Parent.FullName);
            }
            return null;
        }
    }
}
