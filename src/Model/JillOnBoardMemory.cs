using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    /// <summary>
    /// One on-board memory slot of the mouse.
    /// </summary>
    public class JillOnBoardMemory : ObservableObject
    {
        JillProfile profile;
        bool profileAssigned;
        bool slotBelongToActiveUser = true;
        bool isEnabled = true;
        bool dropped;
        bool deletePressed;
        bool dropDownZone;

        public int Index { get; set; }

        public string CircleColor { get; set; }

        public JillProfile Profile
        {
            get { return profile; }
            set { SetProperty(ref profile, value); }
        }

        public bool ProfileAssigned
        {
            get { return profileAssigned; }
            set { SetProperty(ref profileAssigned, value); }
        }

        // Starts true: an empty slot accepts drops.
        public bool SlotBelongToActiveUser
        {
            get { return slotBelongToActiveUser; }
            set { SetProperty(ref slotBelongToActiveUser, value); }
        }

        // False while the slot's last write is being processed.
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        // True while the overwrite question is shown.
        public bool Dropped
        {
            get { return dropped; }
            set { SetProperty(ref dropped, value); }
        }

        // True while the delete question is shown.
        public bool DeletePressed
        {
            get { return deletePressed; }
            set { SetProperty(ref deletePressed, value); }
        }

        // True while a valid drag is over the slot.
        public bool DropDownZone
        {
            get { return dropDownZone; }
            set { SetProperty(ref dropDownZone, value); }
        }
    }
}
