using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using NR1.Core.ViewModels;

namespace NR1.Core.Models
{
    /// <summary>
    /// The panel as installed: its grid of targets, the brightness to light them with and the
    /// controllers that drive it, kept in Machine.json beside the program.
    /// </summary>
    public class Machine : PropertyChangedNotification
    {
        private static string ConfigurationFile => Path.Combine(AppContext.BaseDirectory, "Machine.json");

        public int Width
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public int Height
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        /// <summary>
        /// 0 (off) to 1000 (full).
        /// </summary>
        public int PanelBrightness
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public List<Device> Devices { get; set; } = new List<Device>();

        /// <summary>
        /// Returns null when the file is missing or unreadable.
        /// </summary>
        public static Machine LoadConfiguration()
        {
            try
            {
                return JsonConvert.DeserializeObject<Machine>(File.ReadAllText(ConfigurationFile));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void SaveConfiguration()
        {
            File.WriteAllText(ConfigurationFile, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Turns every target of every device off.
        /// </summary>
        public void Reset()
        {
            foreach (var device in Devices)
            {
                device.TurnAllOff();
            }
        }
    }
}
