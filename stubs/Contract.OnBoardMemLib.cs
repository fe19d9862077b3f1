// Stand-in for the device-service's on-board memory contract Contract.OnBoardMemLib, which can't be had here.
using System;
using System.Collections.Generic;
using Contract.Common;

namespace Contract.OnBoardMemLib
{
    public class OnBoardMem
    {
        public int MaxProfiles { get; set; }

        // Percent of on-board memory still free.
        public double AvailableMemory { get; set; }

        // The occupied slots only.
        public List<OnBoardMemSlot> OnBoardMemSlots { get; set; }
    }

    public class OnBoardMemSlot
    {
        public int Index { get; set; }
        public Profile Profile { get; set; }

        // Hash of the login id of the account that stored the profile.
        public string IxtelinID { get; set; }

        internal OnBoardMemSlot Copy()
        {
            return new OnBoardMemSlot { Index = Index, Profile = Profile.Copy(), IxtelinID = IxtelinID };
        }
    }

    public class OnBoardMacro
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }

        // The on-board profiles that use the macro.
        public List<Profile> OnBoardProfiles { get; set; }
    }
}
