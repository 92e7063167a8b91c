using System.Collections.Generic;
using HidSharp;

namespace NR1.Core.Utilities
{
    public static class DeviceManager
    {
        /// <summary>
        /// USB ids of the panel's controllers. The first commit doesn't name them: these are a
        /// test pair, to be set to the ids that the controllers' firmware reports.
        /// </summary>
        public const int VendorId = 0x1209;
        public const int ProductId = 0x0001;

        /// <summary>
        /// The panel controllers attached now.
        /// </summary>
        public static IEnumerable<HidDevice> GetConnectedDevices()
        {
            return DeviceList.Local.GetHidDevices(VendorId, ProductId);
        }
    }
}
