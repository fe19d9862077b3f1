// Stand-in for the device-service's contract library Contract.Common (profiles, devices and the
// service clients), which can't be had here. Every client works on the in-memory DeviceService.
using System;
using System.Collections.Generic;
using System.Linq;
using Contract.MacroLib;
using Contract.MappingsLib;

namespace Contract.Common
{
    public class Profile
    {
        public Guid ProfileId { get; set; }

        // An empty name is how callers see a failed Add or no active profile.
        public string Name { get; set; } = "";

        internal Profile Copy()
        {
            return (Profile)MemberwiseClone();
        }
    }

    public class Device
    {
        public long Handle { get; set; }
    }

    public class DeviceInfo : Device
    {
        public string Name { get; set; }
    }

    public class ProfileControllerClient : IDisposable
    {
        public List<Profile> GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Sync)
            {
                return DeviceService.IsMouse(handle) ? DeviceService.Profiles.Select(p => p.Copy()).ToList() : new List<Profile>();
            }
        }

        public Profile GetActiveProfileByDeviceHandle(long handle)
        {
            lock (DeviceService.Sync)
            {
                Profile active = DeviceService.IsMouse(handle) ? DeviceService.FindProfile(DeviceService.ActiveProfileId) : null;
                return active?.Copy() ?? new Profile();
            }
        }

        public bool SetActiveProfile(long handle, Profile profile)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(handle) || DeviceService.FindProfile(profile.ProfileId) == null)
                {
                    return false;
                }
                DeviceService.ActiveProfileId = profile.ProfileId;
                return true;
            }
        }

        /// <summary>
        /// Creates a profile with a free default name and makes it active.
        /// </summary>
        public Profile Add(Device device)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(device.Handle))
                {
                    return new Profile();
                }
                return AddActive(new Profile { ProfileId = Guid.NewGuid(), Name = FreeName("New Profile") });
            }
        }

        /// <summary>
        /// Copies the profile and its mappings under a new id and a free name, and makes the copy active.
        /// </summary>
        public Profile Duplicate(Profile profile)
        {
            lock (DeviceService.Sync)
            {
                Profile original = DeviceService.FindProfile(profile.ProfileId);
                if (original == null)
                {
                    return new Profile();
                }
                Profile copy = new Profile { ProfileId = Guid.NewGuid(), Name = FreeName(original.Name + " - Copy") };
                List<Mapping> mappings;
                if (DeviceService.Mappings.TryGetValue(original.ProfileId, out mappings))
                {
                    DeviceService.Mappings[copy.ProfileId] = new List<Mapping>(mappings);
                }
                return AddActive(copy);
            }
        }

        /// <summary>
        /// Deletes the profile, frees the on-board slots that hold it and, when it was active,
        /// makes another profile active.
        /// </summary>
        public bool Delete(Profile profile)
        {
            lock (DeviceService.Sync)
            {
                if (DeviceService.Profiles.RemoveAll(p => p.ProfileId == profile.ProfileId) == 0)
                {
                    return false;
                }
                DeviceService.Free(s => s.Profile.ProfileId == profile.ProfileId);
                DeviceService.Mappings.Remove(profile.ProfileId);
                if (DeviceService.ActiveProfileId == profile.ProfileId)
                {
                    DeviceService.ActiveProfileId = DeviceService.Profiles.Select(p => p.ProfileId).FirstOrDefault();
                }
                return true;
            }
        }

        /// <summary>
        /// Stores the profile's new name, on-board copies included.
        /// </summary>
        public bool Rename(Profile profile)
        {
            lock (DeviceService.Sync)
            {
                Profile stored = DeviceService.FindProfile(profile.ProfileId);
                if (stored == null)
                {
                    return false;
                }
                stored.Name = profile.Name;
                foreach (var slot in DeviceService.Slots.Where(s => s.Profile.ProfileId == profile.ProfileId))
                {
                    slot.Profile.Name = profile.Name;
                }
                return true;
            }
        }

        static Profile AddActive(Profile profile)
        {
            DeviceService.Profiles.Add(profile);
            DeviceService.ActiveProfileId = profile.ProfileId;
            return profile.Copy();
        }

        static string FreeName(string name)
        {
            string free = name;
            for (int number = 2; DeviceService.Profiles.Any(p => p.Name == free); ++number)
            {
                free = name + " (" + number + ")";
            }
            return free;
        }

        public void Dispose()
        {
        }
    }

    public class MacroClient : IDisposable
    {
        /// <summary>
        /// The macro with the id, or null when it is unknown.
        /// </summary>
        public Macro Get(Guid macroId)
        {
            lock (DeviceService.Sync)
            {
                return DeviceService.FindMacro(macroId)?.Copy();
            }
        }

        public void Dispose()
        {
        }
    }

    public class MappingClient : IDisposable
    {
        /// <summary>
        /// The mappings of the device's active profile, or null for an unknown device.
        /// </summary>
        public DeviceMappings GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(handle))
                {
                    return null;
                }
                List<Mapping> mappings;
                DeviceService.Mappings.TryGetValue(DeviceService.ActiveProfileId, out mappings);
                return new DeviceMappings { MappingList = new List<Mapping>(mappings ?? new List<Mapping>()) };
            }
        }

        public void Dispose()
        {
        }
    }

    public class DevicesClient
    {
        public List<DeviceInfo> GetConnectedDevices()
        {
            return new List<DeviceInfo> { new DeviceInfo { Handle = DeviceService.Mouse.Handle, Name = DeviceService.Mouse.Name } };
        }

        /// <summary>
        /// The battery level in percent, or 0 for an unknown device.
        /// </summary>
        public int GetBatteryLevel(long handle)
        {
            return DeviceService.IsMouse(handle) ? DeviceService.BatteryLevel : 0;
        }

        /// <summary>
        /// The DPI value of each sensitivity stage of the device.
        /// </summary>
        public List<int> GetSensitivityStages(long handle)
        {
            return DeviceService.IsMouse(handle) ? DeviceService.SensitivityStages.ToList() : new List<int>();
        }
    }
}
