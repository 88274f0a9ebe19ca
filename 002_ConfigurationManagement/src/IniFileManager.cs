/*
 * Mirrors the devices described by an agent's INI file in an observable collection. Update skips
 * content whose hash matches the last one seen and parses the rest. Inside the sync context it
 * then removes devices no longer present, copies new values into devices with the same section
 * name, and adds unseen ones.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Configuration.Utils;
using MonitorService.Model;
using Dalsanor.Common;

namespace Configuration.Management
{
    internal class IniFileManager
    {
        #region Fields

        private readonly SyncContext _syncContext;

        #endregion

        public IniFileManager()
        {
            _syncContext = new SyncContext(null);
            Devices = new ObservableCollection<StorageDevice>();
        }

        #region Properties
        
        public ObservableCollection<StorageDevice> Devices { get; private set; }

        public string LastFileHash { get; private set; }

        #endregion

        #region Methods

        public void Update(IniFileInfo iniFileInfo)
        {
            Arg.IsNotNull(iniFileInfo, nameof(iniFileInfo));

            // An unchanged hash means unchanged content, so nothing is parsed and the collection
            // is left alone.
            if (iniFileInfo.Hash == LastFileHash)
                return;

            LastFileHash = iniFileInfo.Hash;
            var newDevices = IniFileParser.GetDevices(iniFileInfo.Content);
            var newDevicesValues = new System.Collections.Generic.HashSet<DeviceSectionName>(newDevices.Select(d => d.Name));
            var existingDevicesMap = Devices.ToDictionary(d => d.Name);
            var removedDevices = Devices.Where(d => !newDevicesValues.Contains(d.Name)).ToList();

            _syncContext.Call(() =>
            {
                removedDevices.ForEach(d => Devices.Remove(d));
                foreach (var oldDevice in newDevices)
                {
                    StorageDevice existingDevice;
                    if (existingDevicesMap.TryGetValue(oldDevice.Name, out existingDevice))
                    {
                        // The existing object is updated in place so that anything bound to it
                        // keeps the same reference.
                        existingDevice.CopyFrom(oldDevice);
                    }
                    else
                    {
                        Devices.Add(oldDevice);
                    }
                }
            });
        }

        #endregion
    }
}
