/*
 * Enumerates every device currently present through SetupAPI and reports which supported token
 * identifiers appear in each device's identifier string. For each device it tries the hardware ID
 * property, then a second registry property, then the configuration manager device ID, and moves
 * on as soon as one gives a non-blank string. The supported list comes from UsbTokenDetector. The
 * result holds matched list entries rather than device IDs, so several devices of one kind give a
 * single entry. The device list handle is released in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SydaVio
{
    internal static class UsbTokenScanner
    {
        /// <summary>
        /// Combined, these flags limit enumeration to attached devices while dropping any class
        /// filter, so every connected device is visited.
        /// </summary>
        private const int DIGCF_PRESENT = 0x00000002;
        private const int DIGCF_ALLCLASSES = 0x00000004;

        private const int SPDRP_HARDWAREID = 0x00000001;

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(
            IntPtr ClassGuid, string Enumerator, IntPtr hwndParent, int Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet, int MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            int Property,
            out uint PropertyRegDataType,
            byte[] PropertyBuffer,
            int PropertyBufferSize,
            out uint RequiredSize);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
        private static extern int CM_Get_Device_ID(
         int dnDevInst,
         StringBuilder Buffer,
         int BufferLen,
         int ulFlags);


        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// cbSize must hold the struct's marshalled size before enumeration, because SetupAPI
            /// checks it against its own layout.
            /// </summary>
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        public static HashSet<string> ScanConnectedTokens()
        {
            HashSet<string> found = new HashSet<string>();

            HashSet<string> tokenList = UsbTokenDetector.getSupportedTokenList();

            IntPtr deviceInfoSet = SetupDiGetClassDevs(
                IntPtr.Zero, null, IntPtr.Zero,
                DIGCF_PRESENT | DIGCF_ALLCLASSES);

            // A zero handle ends the scan with an empty set.
            if (deviceInfoSet == IntPtr.Zero)
                return found;

            try
            {
                SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA
                {
                    cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA))
                };

                // The loop ends when SetupDiEnumDeviceInfo returns false past the last index, and
                // the same struct is reused for each device.
                for (int i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref devInfo); i++)
                {
                    byte[] hwIdBuffer = new byte[2048];
                    string hwId = "";

                    if (SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref devInfo, SPDRP_HARDWAREID,
                        out _, hwIdBuffer, hwIdBuffer.Length, out _))
                    {
                        // The hardware ID property holds several null-separated strings. Decoding
                        // the whole buffer as UTF-16 keeps all of them, so the later Contains test
                        // can match any one.
                        hwId = Encoding.Unicode.GetString(hwIdBuffer);
                    }

                    if (string.IsNullOrWhiteSpace(hwId) && SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref devInfo, 2, out _,
                        hwIdBuffer, hwIdBuffer.Length, out _))
                    {
                        hwId = Encoding.Unicode.GetString(hwIdBuffer);
                    }

                    if (string.IsNullOrWhiteSpace(hwId))
                    {
                        StringBuilder sb = new StringBuilder(512);
                        // CM_Get_Device_ID returns zero on success and fills the builder with the
                        // device instance ID.
                        int result = CM_Get_Device_ID( devInfo.DevInst, sb,  sb.Capacity, 0);

                        if (result == 0)
                        {
                            hwId = sb.ToString();
                        }
                    }

                    if (!string.IsNullOrEmpty(hwId))
                    {
                        foreach (string token in tokenList)
                        {
                            // Matching is a case-sensitive substring test, and the first matching
                            // entry ends the inner loop, so each device adds at most one token.
                            if (hwId.Contains(token))
                            {
                                found.Add(token);
                                break;
                            }
                        }
                    }
                }

            }
            finally
            {
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return found;
        }
    }
}
