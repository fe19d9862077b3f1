/*
 * Code-behind of the mouse page. It builds the view model, listens to the static reset request
 * only while the page is loaded, and watches the view model's property changes. When the selected
 * profile changes, it recolours the memory icon. When a write finishes, it re-enables the slots
 * listed in UtilityFunctions.OBMProcessingProfilesIds and hides the busy animation. Profile-name
 * keys go to the edit command, and a confirmed reset deletes every on-board slot before refreshing
 * the slot and macro views.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common.OnBoardMemLib;
using Ixtelin.Synapse3.Advanced.ViewModel;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;

namespace Ixtelin.Synapse3.Advanced.View
{
    /// <summary>
    /// The mouse page: profiles, on-board memory slots, stored macros, battery and sensitivity.
    /// </summary>
    public partial class JillView : UserControl
    {
        readonly JillVM viewModel;

        public JillView()
        {
            InitializeComponent();
            // memoryIcon only exists after InitializeComponent has run, so the view model must be
            // built after that call.
            viewModel = new JillVM(this, memoryIcon);
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            DataContext = viewModel;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The event is static, so subscribing on Loaded and unsubscribing on Unloaded keeps it
            // from holding this view and from showing reset questions for a page that is no longer
            // shown.
            UtilityFunctions.OpenResetWindow += OnOpenResetWindow;
            viewModel.LoadNewMouseSensitivityStage();
            // SelectedProfile must already be set here, because its DeviceProfile is read without
            // a null check.
            viewModel.SetMemoryIconColor(viewModel.SelectedProfile.DeviceProfile);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UtilityFunctions.OpenResetWindow -= OnOpenResetWindow;
            viewModel.Unload();
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(JillVM.SelectedProfile))
            {
                viewModel.SetMemoryIconColor(viewModel.SelectedProfile.DeviceProfile);
            }
            // The view model's work is done when it sets UpdateBindings (drop, overwrite, on-board
            // delete) or replaces the profile list (add, delete, rename, duplicate).
            else if ((e.PropertyName == nameof(JillVM.UpdateBindings) && viewModel.UpdateBindings) || e.PropertyName == nameof(JillVM.GetProfileList))
            {
                // BeginInvoke queues the clean-up on the dispatcher, so slots and the busy
                // animation are touched on the UI thread after the current notification returns.
                Dispatcher.BeginInvoke(new Action(EndOnBoardProcessing));
            }
        }

        /// <summary>
        /// The device has finished each write when its call returns: the slots just written accept
        /// drags again and the busy indicator hides.
        /// </summary>
        void EndOnBoardProcessing()
        {
            foreach (JillOnBoardMemory slot in viewModel.GetJill.JillOnBoardMemoryList)
            {
                if (UtilityFunctions.OBMProcessingProfilesIds.Contains(slot.Profile.DeviceProfile.ProfileId))
                {
                    slot.IsEnabled = true;
                }
            }
            // Emptied after the loop, so the next batch of writes starts from an empty list; slots
            // whose profile was not listed keep their IsEnabled value.
            UtilityFunctions.OBMProcessingProfilesIds.Clear();
            customizeTabBusyAnimation.Visibility = Visibility.Hidden;
            // The handler acts on UpdateBindings only when it is true, so setting it false here
            // schedules no further clean-up.
            viewModel.UpdateBindings = false;
        }

        void OnProfileNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // IsEscapeKey is set before the command runs; UpdateTarget then copies the bound
                // name back into the box, so the typed text is replaced.
                viewModel.IsEscapeKey = true;
                viewModel.EditProfileCommand.Execute(profileName.Text);
                profileName.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
            else if (e.Key == Key.Enter)
            {
                viewModel.EditProfileCommand.Execute(profileName.Text);
            }
        }

        async void OnOpenResetWindow(object sender, EventArgs e)
        {
            // Anything but Yes leaves the memory untouched.
            if (MessageBox.Show("Reset the mouse's on-board memory? Every profile stored on it is deleted.", "Reset", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            using (OnBoardMemClient client = new OnBoardMemClient())
            {
                // Slot indexes run from 1 to MaxObmProfiles inclusive; with 5 slots, indexes 1 to
                // 5 are deleted, and the false result for an empty slot is ignored.
                for (int index = 1; index <= viewModel.MaxObmProfiles; ++index)
                {
                    client.DeleteProfile(handle, index);
                }
            }
            // The views are refreshed once, after all deletes, so they read the emptied memory.
            viewModel.UpdateOnBoardMemorySlotsInfo();
            viewModel.SetMemoryIconColor(viewModel.SelectedProfile.DeviceProfile);
            await viewModel.UpdateStoredMacrosList();
        }
    }
}
