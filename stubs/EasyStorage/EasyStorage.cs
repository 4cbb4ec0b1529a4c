/*
 * STAND-IN for the EasyStorage library (no registry serves it): a small working replacement with
 * the members the game calls. Files really are saved and loaded, under the per-user data folder
 * (LocalApplicationData, which is $XDG_DATA_HOME or ~/.local/share here), one folder per container.
 * There is no device selector to show: PromptForDevice picks that folder on the component's next
 * Update and raises DeviceSelected then.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public enum Language { English }

    public enum SaveDeviceEventResponse { Nothing, Prompt, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public static class EasyStorageSettings
    {
        /// <summary>
        /// The languages of the device prompts, which this replacement does not show.
        /// </summary>
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Load(string containerName, string fileName, FileAction loadAction);
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
    }

    /// <summary>
    /// A save device over a folder on disk; IsReady once a folder has been chosen.
    /// </summary>
    public abstract class SaveDevice : IAsyncSaveDevice
    {
        protected string RootPath { get; set; }

        public bool IsReady
        {
            get { return RootPath != null; }
        }

        string PathOf(string containerName, string fileName)
        {
            return Path.Combine(RootPath, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return IsReady && File.Exists(PathOf(containerName, fileName));
        }

        public void Load(string containerName, string fileName, FileAction loadAction)
        {
            using (Stream stream = File.OpenRead(PathOf(containerName, fileName)))
            {
                loadAction(stream);
            }
        }

        /// <summary>
        /// Writes the file before it returns.
        /// </summary>
        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string path = PathOf(containerName, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Stream stream = File.Create(path))
            {
                saveAction(stream);
            }
        }
    }

    /// <summary>
    /// The save device of one player, added to the game's components.
    /// </summary>
    public class PlayerSaveDevice : SaveDevice, IGameComponent, IUpdateable
    {
        bool m_Prompting;

        public PlayerSaveDevice(PlayerIndex player)
        {
            Player = player;
        }

        public PlayerIndex Player { get; private set; }

        public event EventHandler<EventArgs> DeviceSelected;
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public bool Enabled { get { return true; } }
        public int UpdateOrder { get { return 0; } }
        public event EventHandler<EventArgs> EnabledChanged;
        public event EventHandler<EventArgs> UpdateOrderChanged;

        public void Initialize()
        {
        }

        /// <summary>
        /// Asks for a device; the next Update selects it.
        /// </summary>
        public void PromptForDevice()
        {
            m_Prompting = true;
        }

        public void Update(GameTime gameTime)
        {
            if (!m_Prompting)
                return;
            m_Prompting = false;
            RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Player" + ((int)Player + 1));
            if (DeviceSelected != null)
            {
                DeviceSelected(this, EventArgs.Empty);
            }
        }
    }
}
