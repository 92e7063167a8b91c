/*
 * Works on the Machine.json in the output folder: one test reads the shipped values, and the other
 * saves changed ones, reads them back, deletes the file and restores the shipped text. xUnit runs
 * the tests of one class one at a time, so the rewrite never overlaps the read.
 */
using System;
using System.IO;
using NR1.Core.Models;
using NR1.Stubs;
using Xunit;

namespace NR1.Tests
{
    /// <summary>
    /// Start and Save Global Settings, on the Machine.json that ships beside the program.
    /// </summary>
    public class MachineTests
    {
        /// <summary>
        /// The same path Machine builds for itself, so the test can keep and put back the file.
        /// </summary>
        private static readonly string ConfigurationFile = Path.Combine(AppContext.BaseDirectory, "Machine.json");

        [Fact]
        public void ShippedSettingsLoad()
        {
            var machine = Machine.LoadConfiguration();

            Assert.Equal(10, machine.Width);
            Assert.Equal(10, machine.Height);
            Assert.Equal(1000, machine.PanelBrightness);
            Assert.Empty(machine.Devices);
        }

        [Fact]
        public void SavedSettingsLoadBackAndAMissingFileGivesNull()
        {
            // Kept first because SaveConfiguration overwrites the file and the test later deletes
            // it; the finally block writes it back whether the asserts pass or not.
            var shipped = File.ReadAllText(ConfigurationFile);
            try
            {
                var machine = Machine.LoadConfiguration();
                machine.Width = 6;
                machine.Height = 4;
                machine.PanelBrightness = 350;
                var device = new Device();
                // DeviceSerialNo is still null, so DeviceOnline copies the serial number from the
                // HID device; only that number is saved, which is why the loaded device is not
                // connected.
                device.DeviceOnline(new StandInPanel("PANEL7"));
                machine.Devices.Add(device);

                machine.SaveConfiguration();
                var loaded = Machine.LoadConfiguration();

                Assert.Equal(6, loaded.Width);
                Assert.Equal(4, loaded.Height);
                Assert.Equal(350, loaded.PanelBrightness);
                Assert.Equal("PANEL7", Assert.Single(loaded.Devices).DeviceSerialNo);
                Assert.False(loaded.Devices[0].IsConnected);

                File.Delete(ConfigurationFile);
                // LoadConfiguration turns the missing-file exception into null.
                Assert.Null(Machine.LoadConfiguration());
            }
            finally
            {
                File.WriteAllText(ConfigurationFile, shipped);
            }
        }
    }
}
