// Stand-in for the device-service and the mouse it drives, which can't be had here: one in-memory
// state shared by every client instance, keeping its own copies of profiles and slots matched by id.
// It is seeded with one mouse that shows every branch of the mouse page.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.OnBoardMemLib;
using Contract.MacroLib;
using Contract.MappingsLib;
using Contract.OnBoardMemLib;

namespace Contract.Common
{
    internal static class DeviceService
    {
        internal static readonly object Sync = new object();

        // Percent of on-board memory that one stored profile takes, and macro bytes per percent.
        const double MemoryPerProfile = 1.25;
        const double MacroBytesPerPercent = 40;
        internal const int MaxSlots = 5;

        internal static readonly DeviceInfo Mouse = new DeviceInfo { Handle = 1, Name = "Mouse" };
        internal const int BatteryLevel = 76;
        internal static readonly int[] SensitivityStages = { 400, 800, 1600, 3200, 6400 };

        internal static readonly List<Profile> Profiles = new List<Profile>();
        internal static Guid ActiveProfileId;
        internal static readonly Dictionary<Guid, List<Mapping>> Mappings = new Dictionary<Guid, List<Mapping>>();
        internal static readonly List<Macro> Macros = new List<Macro>();

        // Occupied on-board slots and the macros stored beside them.
        internal static readonly List<OnBoardMemSlot> Slots = new List<OnBoardMemSlot>();
        internal static readonly HashSet<Guid> StoredMacroIds = new HashSet<Guid>();

        static DeviceService()
        {
            var combo = new Macro { Id = Guid.NewGuid(), Name = "Combo", Length = 800 };
            var burst = new Macro { Id = Guid.NewGuid(), Name = "Burst", Length = 400 };
            var marathon = new Macro { Id = Guid.NewGuid(), Name = "Marathon", Length = 3800 };
            Macros.AddRange(new[] { combo, burst, marathon });

            var basic = new Profile { ProfileId = Guid.NewGuid(), Name = "Default" };
            var gaming = new Profile { ProfileId = Guid.NewGuid(), Name = "Gaming" };
            var office = new Profile { ProfileId = Guid.NewGuid(), Name = "Office" };
            Profiles.AddRange(new[] { basic, gaming, office });
            ActiveProfileId = gaming.ProfileId;

            Mappings[gaming.ProfileId] = new List<Mapping>
            {
                new Mapping { MappingGroup = MappingGroup.KeyboardGroup },
                MacroMapping(combo),
                MacroMapping(marathon),
            };
            Mappings[office.ProfileId] = new List<Mapping> { MacroMapping(burst) };

            // Slot 1 holds a profile of the current account (Marathon does not fit beside it), slot 3
            // one stored by another account.
            Store(1, gaming, CurrentAccountHash());
            Store(3, new Profile { ProfileId = Guid.NewGuid(), Name = "Tournament" }, OnboardMemMD5.GetHash("another.account"));
        }

        static Mapping MacroMapping(Macro macro)
        {
            return new Mapping { MappingGroup = MappingGroup.MacroGroup, MacroGroup = new MacroGroup { Id = macro.Id } };
        }

        internal static bool IsMouse(long handle)
        {
            return handle == Mouse.Handle;
        }

        internal static string CurrentAccountHash()
        {
            return OnboardMemMD5.GetHash(AccountsClient.Instance().GetIxtelinUserLoginId().Result);
        }

        internal static Profile FindProfile(Guid profileId)
        {
            return Profiles.Find(p => p.ProfileId == profileId);
        }

        internal static Macro FindMacro(Guid macroId)
        {
            return Macros.Find(m => m.Id == macroId);
        }

        internal static IEnumerable<Guid> MacrosOf(Guid profileId)
        {
            List<Mapping> mappings;
            if (!Mappings.TryGetValue(profileId, out mappings))
            {
                return Enumerable.Empty<Guid>();
            }
            return mappings.Where(m => m.MappingGroup == MappingGroup.MacroGroup).Select(m => m.MacroGroup.Id);
        }

        internal static int MacroSize(Macro macro)
        {
            return (int)Math.Ceiling(macro.Length / MacroBytesPerPercent);
        }

        internal static double AvailableMemory()
        {
            return 100 - Slots.Count * MemoryPerProfile - StoredMacroIds.Sum(id => MacroSize(FindMacro(id)));
        }

        /// <summary>
        /// Writes the profile into the slot with the owner's hash and stores its macros that fit;
        /// returns 8 when some did not fit, else 0.
        /// </summary>
        internal static int Store(int index, Profile profile, string ownerHash)
        {
            Slots.RemoveAll(s => s.Index == index);
            Slots.Add(new OnBoardMemSlot { Index = index, Profile = profile.Copy(), IxtelinID = ownerHash });
            int result = 0;
            foreach (Guid macroId in MacrosOf(profile.ProfileId).Where(id => !StoredMacroIds.Contains(id)).ToList())
            {
                Macro macro = FindMacro(macroId);
                if (macro == null)
                {
                    continue;
                }
                if (MacroSize(macro) <= AvailableMemory())
                {
                    StoredMacroIds.Add(macroId);
                }
                else
                {
                    result |= 8;
                }
            }
            DropUnusedMacros();
            return result;
        }

        internal static bool Free(Predicate<OnBoardMemSlot> match)
        {
            bool freed = Slots.RemoveAll(match) > 0;
            DropUnusedMacros();
            return freed;
        }

        static void DropUnusedMacros()
        {
            StoredMacroIds.RemoveWhere(id => !Slots.Any(s => MacrosOf(s.Profile.ProfileId).Contains(id)));
        }
    }
}
