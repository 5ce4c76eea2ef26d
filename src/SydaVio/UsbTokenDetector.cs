using System.Collections.Generic;

namespace SydaVio
{
    internal static class UsbTokenDetector
    {
        /// <summary>
        /// Returns the hardware-ID fragments of the supported tokens. The scanner matches them by
        /// substring against IDs such as USB\VID_096E&amp;PID_0807&amp;REV_0100, so the hex digits
        /// are upper-case, as Windows writes them.
        /// </summary>
        public static HashSet<string> getSupportedTokenList()
        {
            return new HashSet<string>
            {
                "VID_0529&PID_0620", // Aladdin/SafeNet Token JC (eToken 5110)
                "VID_0529&PID_0600", // Aladdin eToken Pro 64k
                "VID_096E&PID_0807"  // Feitian ePass2003
            };
        }
    }
}
