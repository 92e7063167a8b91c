// Stand-in for the panel hardware: a HID controller that keeps which cells the program lit and
// sends presses back as the real one would. Not the device itself; it lets tests run the panel.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using HidSharp;
using NR1.Core.Utilities;

namespace NR1.Stubs
{
    public class StandInPanel : HidDevice
    {
        private const int ReportLength = 8;

        private readonly string _serialNumber;
        private readonly Dictionary<(int Row, int Column), (int Brightness, bool Antisaccade)> _litCells =
            new Dictionary<(int Row, int Column), (int Brightness, bool Antisaccade)>();
        private StandInPanelStream _stream;

        public StandInPanel(string serialNumber)
        {
            _serialNumber = serialNumber;
        }

        /// <summary>
        /// When above 0, each cell lit is pressed this many ms later, as a person at the panel would.
        /// </summary>
        public int ReactionDelay { get; set; }

        /// <summary>
        /// The cells lit now, with the brightness and antisaccade cue they were lit with.
        /// </summary>
        public Dictionary<(int Row, int Column), (int Brightness, bool Antisaccade)> LitCells
        {
            get
            {
                lock (_litCells)
                {
                    return new Dictionary<(int Row, int Column), (int Brightness, bool Antisaccade)>(_litCells);
                }
            }
        }

        public override string DevicePath => "standin-panel-" + _serialNumber.ToLowerInvariant();

        public override int VendorID => DeviceManager.VendorId;

        public override int ProductID => DeviceManager.ProductId;

        public override int ReleaseNumberBcd => 0x0100;

        /// <summary>
        /// Sends the input report of a press of this machine cell.
        /// </summary>
        public void Press(int row, int column)
        {
            var report = new byte[ReportLength];
            report[1] = 1;
            report[2] = (byte)row;
            report[3] = (byte)column;
            _stream.AddInputReport(report);
        }

        public override string GetSerialNumber(GetStringFlags flags)
        {
            return _serialNumber;
        }

        public override string GetFileSystemName()
        {
            return DevicePath;
        }

        public override int GetMaxInputReportLength()
        {
            return ReportLength;
        }

        public override int GetMaxOutputReportLength()
        {
            return ReportLength;
        }

        public override int GetMaxFeatureReportLength()
        {
            return 0;
        }

        protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig)
        {
            _stream = new StandInPanelStream(this);
            return _stream;
        }

        /// <summary>
        /// Carries out an output report: 1 lights a cell, 2 turns it off, 3 turns all off.
        /// </summary>
        internal void ReceiveOutputReport(byte[] report)
        {
            var cell = ((int)report[2], (int)report[3]);
            lock (_litCells)
            {
                switch (report[1])
                {
                    case 1:
                        _litCells[cell] = (report[4] | (report[5] << 8), report[6] == 1);
                        if (ReactionDelay > 0)
                        {
                            // Sleep, not a timer: timers on the coarse tick may fire a few ms early.
                            var delay = ReactionDelay;
                            Task.Run(() =>
                            {
                                Thread.Sleep(delay);
                                Press(cell.Item1, cell.Item2);
                            });
                        }
                        break;
                    case 2:
                        _litCells.Remove(cell);
                        break;
                    case 3:
                        _litCells.Clear();
                        break;
                }
            }
        }
    }
}
