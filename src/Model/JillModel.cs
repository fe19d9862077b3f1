/*
 * Holds the mouse page's state: the current device's profiles, the selected one, the on-board
 * memory slots, the stored macros and a popup message. The constructor loads the profiles from the
 * profile service and writes the active one straight into the field, so nothing is sent back to
 * the device. After that, each selection made through the setter is sent to the device as its
 * active profile, unless IsCallFromUI is off or IsCallFromRemoveProfile is on. The bindable
 * properties notify changes through SetProperty.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class JillModel : ObservableObject
    {
        ObservableCollection<JillProfile> profileList = new ObservableCollection<JillProfile>();
        JillProfile selectedProfile;
        int availableMem;
        ObservableCollection<JillStoredMacros> storedMacrosList = new ObservableCollection<JillStoredMacros>();
        bool showPopup;
        string popupText;

        /// <summary>
        /// Loads the current device's profiles and selects its active profile.
        /// </summary>
        public JillModel()
        {
            // The handle is read once here, so the current device must already be set, as App does
            // at startup.
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            using (ProfileControllerClient client = new ProfileControllerClient())
            {
                Profile active = client.GetActiveProfileByDeviceHandle(handle);
                foreach (Profile profile in client.GetByDeviceHandle(handle))
                {
                    profileList.Add(new JillProfile() { DeviceProfile = profile, ProfileNameLocal = profile.Name });
                }
                // With no active profile, the service returns an empty Profile whose default id
                // matches nothing, and selectedProfile stays null. Writing the field directly
                // skips the setter's device call.
                selectedProfile = profileList.FirstOrDefault(p => p.DeviceProfile.ProfileId == active.ProfileId);
            }
        }

        // False while the view model selects a profile itself, so the selection is not sent to the device.
        public bool IsCallFromUI { get; set; } = true;

        // True while a deleted profile leaves the list.
        public bool IsCallFromRemoveProfile { get; set; }

        public ObservableCollection<JillProfile> GetProfileList
        {
            get { return profileList; }
            set { SetProperty(ref profileList, value); }
        }

        /// <summary>
        /// The selected profile; a user's pick is made the device's active profile, and null is not taken.
        /// </summary>
        public JillProfile SelectedProfile
        {
            get { return selectedProfile; }
            set
            {
                // A null pick keeps the current selection and sends nothing to the device.
                if (value == null)
                {
                    return;
                }
                SetProperty(ref selectedProfile, value);
                // The field is set before this check, so listeners see the new pick before the
                // device call runs.
                if (IsCallFromUI && !IsCallFromRemoveProfile)
                {
                    using (ProfileControllerClient client = new ProfileControllerClient())
                    {
                        client.SetActiveProfile(ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle, value.DeviceProfile);
                    }
                }
            }
        }

        /// <summary>
        /// This collection is get-only, so the page fills and clears this one instance instead of
        /// replacing it.
        /// </summary>
        public ObservableCollection<JillOnBoardMemory> JillOnBoardMemoryList { get; } = new ObservableCollection<JillOnBoardMemory>();

        // Percent of on-board memory still free.
        public int AvailableMem
        {
            get { return availableMem; }
            set { SetProperty(ref availableMem, value); }
        }

        public ObservableCollection<JillStoredMacros> JillStoredMacrosList
        {
            get { return storedMacrosList; }
            set { SetProperty(ref storedMacrosList, value); }
        }

        public bool ShowPopup
        {
            get { return showPopup; }
            set { SetProperty(ref showPopup, value); }
        }

        public string PopupText
        {
            get { return popupText; }
            set { SetProperty(ref popupText, value); }
        }
    }
}
