/*
 * Checks several services used by the pages against the first connected device, which the
 * constructor also sets as CurrentDevice on the shared ApplicationSetting instance. Each test
 * reads the expected value from a device or memory client and compares it with what the helper or
 * view model shows.
 */
using System.Linq;
using System.Threading.Tasks;
using Common.OnBoardMemLib;
using Contract.Common;
using Ixtelin.Synapse3.BatteryIndicatorVM;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.NewMouseSensitivityViewModel;
using Xunit;

namespace Jill.Tests
{
    public class PageServicesTests
    {
        readonly DeviceInfo device;

        public PageServicesTests()
        {
            device = new DevicesClient().GetConnectedDevices().First();
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = device;
        }

        [Fact]
        public void BothDictionariesHoldTheDragHint()
        {
            ApplicationSetting settings = ApplicationSetting.GetApplicationSettingInstance();

            // Both the English and the other-language dictionary must hold a non-empty entry under
            // this key.
            Assert.False(string.IsNullOrEmpty(settings.EnglishDictionary["Drag_Here"]));
            Assert.False(string.IsNullOrEmpty(settings.OthersDictionary["Drag_Here"]));
        }

        [Fact]
        public void EverySlotOfTheDeviceHasAColour()
        {
            using (var client = new OnBoardMemClient())
            {
                // There must be at least one colour per on-board slot: a device with MaxProfiles 5
                // needs five or more colours.
                Assert.True(UtilityFunctions.onBoardMemSlotColors.Length >= client.GetByDeviceHandle(device.Handle).MaxProfiles);
            }
        }

        [Fact]
        public void ResetRequestReachesTheHandler()
        {
            int raised = 0;
            System.EventHandler handler = (sender, e) => raised++;
            UtilityFunctions.OpenResetWindow += handler;

            UtilityFunctions.RaiseOpenResetWindowEvent();

            // The handler is removed before the assertion, so a failed check still leaves the
            // static event without it.
            UtilityFunctions.OpenResetWindow -= handler;
            Assert.Equal(1, raised);
        }

        [Fact]
        public async Task BatteryShowsTheCurrentDeviceLevel()
        {
            var battery = new BatteryIndicatorVM();

            await battery.LoadBattery(false);
            battery.StopTimers();

            // The level is read again after loading, so this holds only while the device's level
            // does not change between the two reads.
            Assert.Equal(new DevicesClient().GetBatteryLevel(device.Handle), battery.BatteryLevel);
        }

        [Fact]
        public void SensitivityStagesAreLoadedReleasedAndReloaded()
        {
            var stages = new DevicesClient().GetSensitivityStages(device.Handle);
            var sensitivity = new NewMouseSensitivityStageViewModel();
            Assert.Equal(stages, sensitivity.Stages);

            sensitivity.UnLoad();
            // UnLoad is expected to clear Stages, and OnLoad to read the same stages from the
            // device again.
            Assert.Null(sensitivity.Stages);

            sensitivity.OnLoad();
            Assert.Equal(stages, sensitivity.Stages);
        }
    }
}
