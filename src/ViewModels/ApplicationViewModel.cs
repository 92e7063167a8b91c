/*
 * Connects the UI to a Machine and a Game: commands forward to Game methods, file dialogs wrap
 * saving, importing and CSV report export, and Loaded prepares the hardware. Loaded must run
 * first. It reads the machine configuration, brings configured devices online by matching their
 * serial numbers in the paths of connected devices, adds unknown connected devices, opens every
 * device and only then creates the Game. Until then the Game-based commands do nothing or are
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using Microsoft.Win32;
using NR1.Core.Commands;
using NR1.Core.Models;
using NR1.Core.Utilities;
using NR1.Core.ViewModels;
using NR1.Models;

namespace NR1.ViewModels
{
    public class ApplicationViewModel : PropertyChangedNotification
    {
        public Machine Machine
        {
            get => GetValue<Machine>();
            set => SetValue(value);
        }

        public Game Game
        {
            get => GetValue<Game>();
            set => SetValue(value);
        }

        public RelayCommand StartGameCommand { get; }
        public RelayCommand StopGameCommand { get; }
        public RelayCommand SaveGlobalSettingsCommand { get; }
        public RelayCommand TestSequenceCommand { get; }
        public RelayCommand GenerateSequenceCommand { get; }
        public RelayCommand BalancedSequenceCommand { get; }

        public RelayCommand SaveSequenceCommand { get; }
        public RelayCommand ImportSequenceCommand { get; }
        public RelayCommand ExportReportCommand { get; }

        public RelayCommand ExitCommand { get; }

        public ApplicationViewModel()
        {
            // CanStartGame gates start, save, import and export, so each needs a Game that is not
            // running.
            StartGameCommand = new RelayCommand(StartGame, CanStartGame);
            StopGameCommand = new RelayCommand(StopGame, CanStopGame);
            SaveGlobalSettingsCommand = new RelayCommand(SaveGlobalSettings);
            TestSequenceCommand = new RelayCommand(TestSequence);
            GenerateSequenceCommand = new RelayCommand(GenerateSequence);
            BalancedSequenceCommand = new RelayCommand(BalancedSequence);
            SaveSequenceCommand = new RelayCommand(SaveSequence, CanStartGame);
            ImportSequenceCommand = new RelayCommand(ImportSequence, CanStartGame);
            ExitCommand = new RelayCommand(ExitProgram);
            ExportReportCommand = new RelayCommand(ExportReport, CanStartGame);
        }

        private void ExportReport()
        {
            if (Game?.GameSequence?.Activities == null)
            {
                return;
            }

            // Rows come from ToCsv, while the header written below comes from Activity's public
            // property names.
            IEnumerable<string> report = Game.GameSequence.Activities.ToCsv();

            var sfd = new SaveFileDialog
            {
                Title = "Export Report",
                DefaultExt = ".csv",
                Filter = "CSV File (*.csv) | *.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            var result = sfd.ShowDialog();
            // ShowDialog returns a nullable bool, and a cancelled dialog gives false, so nothing
            // is written.
            if (result == true)
            {
                try
                {
                    using (StreamWriter sw = File.CreateText(sfd.FileName))
                    {
                        // The header is every public property name of Activity, in the order
                        // reflection returns them, joined by commas.
                        var properties = typeof(Activity).GetProperties();
                        sw.WriteLine(string.Join(",", properties.Select(p => p.Name)));
                        foreach (string row in report)
                        {
                            sw.WriteLine(row);
                        }
                    }

                    MessageBox.Show("Report Exported!");
                }
                catch (Exception)
                {
                    MessageBox.Show("Failed to Export Report");
                }
            }
        }

        private static void ExitProgram()
        {
            // Ends the process at once with exit code 0, without the normal WPF shutdown.
            Environment.Exit(0);
        }

        private void TestSequence()
        {
            Game?.TestSequence();
        }

        private void BalancedSequence()
        {
            Game?.BalancedSequence();
        }

        private bool CanStopGame()
        {
            return Game != null && Game.GameInProgress;
        }

        private bool CanStartGame()
        {
            return Game != null && Game.GameInProgress == false;
        }

        private void ImportSequence()
        {
            var ofd = new OpenFileDialog
            {
                Title = "Import Sequence",
                Filter = "JSON File (*.json) | *.json",
                DefaultExt = ".json",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            var result = ofd.ShowDialog();
            if (result == true)
            {
                try
                {
                    // A failure partway through LoadState leaves the settings it had already
                    // applied, and only the error message is shown.
                    Game?.LoadState(ofd.FileName);
                    MessageBox.Show("Sequence Imported!");
                }
                catch (Exception)
                {
                    MessageBox.Show("Error importing Sequence");
                }
            }
        }

        private void SaveSequence()
        {
            if (Game != null)
            {
                var sfd = new SaveFileDialog
                {
                    Title = "Save Sequence",
                    DefaultExt = ".json",
                    Filter = "JSON File (*.json) | *.json",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                var result = sfd.ShowDialog();
                if (result == true)
                {
                    try
                    {
                        Game?.SaveState(sfd.FileName);
                        MessageBox.Show("Sequence Saved!");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Failed to save Sequence");
                    }
                }
            }
        }

        private void GenerateSequence()
        {
            Game?.GenerateSequence();
        }

        private void SaveGlobalSettings()
        {
            Machine.SaveConfiguration();
        }

        private void StopGame()
        {
            Game?.StopGame();
        }

        private void StartGame()
        {
            Game?.StartGame();
        }

        public void Loaded()
        {
            // A null configuration is treated as fatal: a message is shown and the process exits.
            Machine = Machine.LoadConfiguration();
            if (Machine == null)
            {
                MessageBox.Show("Error: Failed to load the machine settings from file");
                Environment.Exit(0);
            }

            var connectedDevices = DeviceManager.GetConnectedDevices();
            foreach (var device in connectedDevices)
            {
                bool deviceExists = false;
                foreach (var d in Machine.Devices)
                {
                    // A match needs the configured serial, lower-cased, to appear in the device
                    // path as given, so a device can bring several configured entries online.
                    if (device.DevicePath.Contains(d.DeviceSerialNo.ToLower()))
                    {
                        d.DeviceOnline(device);
                        d.ActivityCompleted = ActivityComplete;
                        deviceExists = true;
                    }
                }

                // A connected device matching no configured entry is added as a new device so it
                // can still be used.
                if (!deviceExists)
                {
                    var newDevice = new Device();
                    newDevice.DeviceOnline(device);
                    newDevice.ActivityCompleted = ActivityComplete;
                    Machine.Devices.Add(newDevice);
                }
            }

            // Missing devices only produce a warning; setup continues with what is connected.
            if (Machine.Devices.Any(d => d.IsConnected == false))
            {
                MessageBox.Show("You are missing essential devices");
            }

            foreach (var device in Machine.Devices)
            {
                // Open is called on every device, connected or not.
                device.Open();
            }

            // Created last so the game sees the final device list.
            Game = new Game(Machine);
        }

        private void ActivityComplete()
        {
            // The relative path is resolved against the current working directory, and Play
            // returns while the sound plays.
            SoundPlayer player = new SoundPlayer(@"Sounds\fastboink.wav");
            player.Play(); 
        }
    }
}
