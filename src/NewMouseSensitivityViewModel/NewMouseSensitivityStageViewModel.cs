/*
 * Exposes the DPI value of each sensitivity stage of the current device as a bindable list. The
 * constructor loads it at once, and OnLoad rereads it, while UnLoad sets it to null.
 */
using System.Collections.ObjectModel;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.NewMouseSensitivityViewModel
{
    public class NewMouseSensitivityStageViewModel : ObservableObject
    {
        ObservableCollection<int> stages;

        public NewMouseSensitivityStageViewModel()
        {
            OnLoad();
        }

        // DPI value of each sensitivity stage of the current device; null once unloaded.
        public ObservableCollection<int> Stages
        {
            get { return stages; }
            set { SetProperty(ref stages, value); }
        }

        public void OnLoad()
        {
            // CurrentDevice must be set before construction, because its Handle is read without a
            // null check.
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            // A new collection is assigned rather than refilled, so bindings see a single Stages
            // change.
            Stages = new ObservableCollection<int>(new DevicesClient().GetSensitivityStages(handle));
        }

        public void UnLoad()
        {
            Stages = null;
        }
    }
}
