using System;
using System.Collections.Generic;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public static class UtilityFunctions
    {
        // Colour of each on-board slot, slot 1 first.
        public static readonly string[] onBoardMemSlotColors = { "#44D62C", "#FF3333", "#00A8FF", "#FFD400", "#C040FF" };

        // Ids of the profiles whose on-board copies are being written.
        public static readonly List<Guid> OBMProcessingProfilesIds = new List<Guid>();

        public static event EventHandler OpenResetWindow;

        public static Device ConvertDevice(DeviceInfo deviceInfo)
        {
            return new Device() { Handle = deviceInfo.Handle };
        }

        public static void RaiseOpenResetWindowEvent()
        {
            OpenResetWindow?.Invoke(null, EventArgs.Empty);
        }
    }
}
