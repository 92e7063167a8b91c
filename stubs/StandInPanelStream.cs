// Stand-in for the panel hardware: the open stream of the stand-in panel's HID controller.
using System;
using System.Collections.Concurrent;
using HidSharp;

namespace NR1.Stubs
{
    public class StandInPanelStream : HidStream
    {
        private readonly StandInPanel _panel;
        private readonly BlockingCollection<byte[]> _inputReports = new BlockingCollection<byte[]>();

        public StandInPanelStream(StandInPanel panel) : base(panel)
        {
            _panel = panel;
        }

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        internal void AddInputReport(byte[] report)
        {
            _inputReports.Add(report);
        }

        /// <summary>
        /// Waits for the next input report, for ReadTimeout ms (for ever when negative).
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!_inputReports.TryTake(out var report, ReadTimeout))
            {
                throw new TimeoutException();
            }

            var length = Math.Min(count, report.Length);
            Array.Copy(report, 0, buffer, offset, length);
            return length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var report = new byte[count];
            Array.Copy(buffer, offset, report, 0, count);
            _panel.ReceiveOutputReport(report);
        }

        /// <summary>
        /// Feature reports throw NotSupportedException in this stub, unlike HidSharp's HidStream,
        /// which exchanges them with the device.
        /// </summary>
        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void SetFeature(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
