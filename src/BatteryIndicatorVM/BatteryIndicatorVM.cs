using System.Threading.Tasks;
using System.Timers;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.BatteryIndicatorVM
{
    public class BatteryIndicatorVM : ObservableObject
    {
        const double RefreshInterval = 60000;

        int batteryLevel;
        Timer refreshTimer;

        // Battery level of the current device in percent.
        public int BatteryLevel
        {
            get { return batteryLevel; }
            set { SetProperty(ref batteryLevel, value); }
        }

        /// <summary>
        /// Reads the current device's battery level; unless it is a refresh, also starts the timer that
        /// refreshes it.
        /// </summary>
        public async Task LoadBattery(bool isRefresh)
        {
            long handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
            BatteryLevel = await Task.Run(() => new DevicesClient().GetBatteryLevel(handle));

            if (!isRefresh && refreshTimer == null)
            {
                refreshTimer = new Timer(RefreshInterval);
                refreshTimer.Elapsed += async (sender, e) => await LoadBattery(true);
                refreshTimer.Start();
            }
        }

        public void StopTimers()
        {
            refreshTimer?.Dispose();
            refreshTimer = null;
        }
    }
}
