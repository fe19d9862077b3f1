// Stand-in for the on-board memory library Common.OnBoardMemLib, which talks to the mouse's memory
// through the device-service: here it works on the in-memory DeviceService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Contract.Common;
using Contract.MacroLib;
using Contract.OnBoardMemLib;

namespace Common.OnBoardMemLib
{
    public static class OnboardMemMD5
    {
        public static string GetHash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        public static bool CompareHashes(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class OnBoardMemClient : IDisposable
    {
        /// <summary>
        /// The device's on-board memory, or null for an unknown device.
        /// </summary>
        public OnBoardMem GetByDeviceHandle(long handle)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(handle))
                {
                    return null;
                }
                return new OnBoardMem
                {
                    MaxProfiles = DeviceService.MaxSlots,
                    AvailableMemory = DeviceService.AvailableMemory(),
                    OnBoardMemSlots = DeviceService.Slots.Select(s => s.Copy()).ToList(),
                };
            }
        }

        public Task<OnBoardMem> GetByDeviceHandleAsync(long handle)
        {
            return Task.FromResult(GetByDeviceHandle(handle));
        }

        /// <summary>
        /// Reads the slot with slot.Index; false when it is empty.
        /// </summary>
        public bool GetProfile(long handle, ref OnBoardMemSlot slot)
        {
            lock (DeviceService.Sync)
            {
                int index = slot.Index;
                OnBoardMemSlot stored = DeviceService.IsMouse(handle) ? DeviceService.Slots.Find(s => s.Index == index) : null;
                if (stored == null)
                {
                    return false;
                }
                slot = stored.Copy();
                return true;
            }
        }

        /// <summary>
        /// Stores slot.Profile in slot.Index for the current account, with its macros that fit.
        /// Returns 0 when stored, 2 when refused, plus 8 when some macros did not fit.
        /// </summary>
        public int AddProfile(long handle, OnBoardMemSlot slot)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(handle) || slot.Index < 1 || slot.Index > DeviceService.MaxSlots)
                {
                    return 2;
                }
                return DeviceService.Store(slot.Index, slot.Profile, DeviceService.CurrentAccountHash());
            }
        }

        /// <summary>
        /// Frees the slot; false when it was empty.
        /// </summary>
        public bool DeleteProfile(long handle, int index)
        {
            lock (DeviceService.Sync)
            {
                return DeviceService.IsMouse(handle) && DeviceService.Free(s => s.Index == index);
            }
        }

        /// <summary>
        /// The macros stored on the device, each with the on-board profiles that use it.
        /// </summary>
        public Task<List<OnBoardMacro>> GetOnBoardMacroProfileListAsync(Device device)
        {
            lock (DeviceService.Sync)
            {
                if (!DeviceService.IsMouse(device.Handle))
                {
                    return Task.FromResult<List<OnBoardMacro>>(null);
                }
                return Task.FromResult(DeviceService.StoredMacroIds.Select(DeviceService.FindMacro).Select(m => new OnBoardMacro
                {
                    Guid = m.Id,
                    Name = m.Name,
                    OnBoardProfiles = DeviceService.Slots.Where(s => DeviceService.MacrosOf(s.Profile.ProfileId).Contains(m.Id)).Select(s => s.Profile.Copy()).ToList(),
                }).ToList());
            }
        }

        /// <summary>
        /// The percent of on-board memory that the macro takes.
        /// </summary>
        public int GetMacroSize(long handle, Macro macro)
        {
            return DeviceService.MacroSize(macro);
        }

        public bool HasMacro(long handle, Guid macroId)
        {
            lock (DeviceService.Sync)
            {
                return DeviceService.IsMouse(handle) && DeviceService.StoredMacroIds.Contains(macroId);
            }
        }

        public void Dispose()
        {
        }
    }
}
