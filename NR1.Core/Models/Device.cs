using System;
using System.IO;
using System.Threading;
using HidSharp;
using Newtonsoft.Json;

namespace NR1.Core.Models
{
    /// <summary>
    /// One USB HID controller of the panel. Output reports: byte 0 report id 0, byte 1 command
    /// (1 light, 2 off, 3 all off), bytes 2 and 3 machine row and column, bytes 4-5 brightness
    /// little-endian, byte 6 the antisaccade cue. Input reports: byte 1 = 1 for a press of the
    /// row and column in bytes 2 and 3. Only the serial number is saved with the machine.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Device
    {
        private const byte LightCommand = 1;
        private const byte OffCommand = 2;
        private const byte AllOffCommand = 3;
        private const byte PressReport = 1;

        private readonly object _writeLock = new object();
        private HidDevice _hidDevice;
        private HidStream _stream;

        [JsonProperty]
        public string DeviceSerialNo { get; set; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Runs for each press on this device that completes an activity.
        /// </summary>
        public Action ActivityCompleted { get; set; }

        /// <summary>
        /// Raised on the reading thread for each press, with the machine row and column.
        /// </summary>
        internal event Action<Device, int, int> Pressed;

        public void DeviceOnline(HidDevice device)
        {
            _hidDevice = device;
            IsConnected = true;
            if (DeviceSerialNo == null)
            {
                DeviceSerialNo = device.GetSerialNumber();
            }
        }

        /// <summary>
        /// Opens a connected device and reads its presses on a background thread; an offline
        /// device stays closed.
        /// </summary>
        public void Open()
        {
            if (!IsConnected)
            {
                return;
            }

            _stream = _hidDevice.Open();
            _stream.ReadTimeout = Timeout.Infinite;
            new Thread(ReadReports) { IsBackground = true }.Start();
        }

        internal void Light(int row, int column, int brightness, bool antisaccade)
        {
            Send(LightCommand, row, column, brightness, antisaccade);
        }

        internal void TurnOff(int row, int column)
        {
            Send(OffCommand, row, column, 0, false);
        }

        internal void TurnAllOff()
        {
            Send(AllOffCommand, 0, 0, 0, false);
        }

        private void ReadReports()
        {
            var report = new byte[_hidDevice.GetMaxInputReportLength()];
            while (true)
            {
                try
                {
                    _stream.Read(report);
                }
                catch (IOException)
                {
                    // The device was unplugged: its presses end here.
                    return;
                }

                if (report[1] == PressReport)
                {
                    Pressed?.Invoke(this, report[2], report[3]);
                }
            }
        }

        /// <summary>
        /// A device that isn't open drops the command.
        /// </summary>
        private void Send(byte command, int row, int column, int brightness, bool antisaccade)
        {
            lock (_writeLock)
            {
                if (_stream == null)
                {
                    return;
                }

                var report = new byte[_hidDevice.GetMaxOutputReportLength()];
                report[1] = command;
                report[2] = (byte)row;
                report[3] = (byte)column;
                report[4] = (byte)(brightness & 0xFF);
                report[5] = (byte)(brightness >> 8);
                report[6] = (byte)(antisaccade ? 1 : 0);
                _stream.Write(report);
            }
        }
    }
}
