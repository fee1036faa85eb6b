/*
 * Wraps a lazily created decoder in a static DecodeString that never throws and returns its input
 * whenever decoding is unavailable or fails.
 */
using System;
using System.Runtime.Remoting.Messaging;


namespace ObfuscationDebugHelper
{
    public sealed class ObfuscationHelper
    {
        private static ObfuscationCall obfuscationSDKCall = null;
        private static bool SDK_FUNCTIONAL = true;
        public static string DecodeString(string encoded)
        {
            try
            {
                if (SDK_FUNCTIONAL)
                {
                    if (obfuscationSDKCall == null)
                    {
                        obfuscationSDKCall = new ObfuscationCall();
                    }

                    if (obfuscationSDKCall.IsSDKAvailable)
                    {
                        try
                        {
                            return obfuscationSDKCall.DecodeString(encoded);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                            // Any failure, including the TimeoutException from decoding, clears
                            // SDK_FUNCTIONAL for the rest of the process, so later calls skip the
                            // decoder and return their input.
                            SDK_FUNCTIONAL = false;
                        }
                    }
                }
            }
            catch
            {
                SDK_FUNCTIONAL = false;
            }

            return encoded;
        }
    }
}
