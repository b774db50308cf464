/*
 * Wraps a Plugin.BLE device as a BasePeripheral, copying its signal strength and deriving an
 * uppercase text Id from the device GUID.
 */
using System;
using System.Linq;
using Plugin.BLE.Abstractions.Contracts;

namespace Flow.Maui.Headset
{
	public class BlePeripheral : BasePeripheral
    {
        public IDevice Device { get; private set; }

        public BlePeripheral(IDevice device)
        {
            this.Device = device;
            this.Rssi = device.Rssi;
            this.Id = DecodeId(device.Id.ToString());
        }

        /// <summary>
        /// When the GUID's first 12 hex digits are all zero, returns its last 12 digits with the
        /// byte pairs in reverse order, e.g. suffix AABBCCDDEEFF gives FFEEDDCCBBAA; any other GUID
        /// is returned uppercased with its hyphens kept.
        /// </summary>
        private static string DecodeId(string deviceGuid)
        {
            string strippedGuid = deviceGuid.Replace("-", string.Empty).ToUpper();
            string prefixGuid = strippedGuid.Substring(0, 12);

            if (prefixGuid.Equals("000000000000"))
            {
                string suffixGuid = strippedGuid.Substring(20, 12);
                return string.Concat(suffixGuid.Select((c, i) => new { c, i })
                    .GroupBy(g => g.i / 2, g => g.c)
                    .Reverse()
                    .SelectMany(c => c));
            } else
            {
                return deviceGuid.ToUpper();
            }

        } // DecodeId

        public override string ToString()
        {
            return $"BlePeripheral: {Device?.Name}, {Id}, {Rssi}";
        }
    }
}
