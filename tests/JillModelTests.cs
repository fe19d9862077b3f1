/*
 * Tests JillModel against the first connected device, using ProfileControllerClient as the
 * reference for that device's profiles. The constructor stores that device as CurrentDevice on the
 * shared ApplicationSetting instance and keeps its handle, so each JillModel and each service
 * query in a test refer to the same device. The second test changes the device's active profile,
 * so the tests depend on the state the service keeps between them.
 */
using System.Linq;
using Contract.Common;
using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.Model;
using Xunit;

// The device stand-in's state is shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jill.Tests
{
    public class JillModelTests
    {
        readonly long handle;

        public JillModelTests()
        {
            // First throws when no device is connected, so every test fails in setup rather than
            // running against nothing.
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = new DevicesClient().GetConnectedDevices().First();
            handle = ApplicationSetting.GetApplicationSettingInstance().CurrentDevice.Handle;
        }

        Profile ActiveProfile()
        {
            using (var client = new ProfileControllerClient())
            {
                return client.GetActiveProfileByDeviceHandle(handle);
            }
        }

        [Fact]
        public void LoadsTheDeviceProfilesAndSelectsTheActiveOne()
        {
            var model = new JillModel();

            using (var client = new ProfileControllerClient())
            {
                // The sequences are compared in order, so the model must list the profiles in the
                // order the service returns them and show each stored Name as its
                // ProfileNameLocal.
                Assert.Equal(client.GetByDeviceHandle(handle).Select(p => p.Name), model.GetProfileList.Select(p => p.ProfileNameLocal));
            }
            Assert.Equal(ActiveProfile().ProfileId, model.SelectedProfile.DeviceProfile.ProfileId);
        }

        [Fact]
        public void OnlyAUsersPickBecomesTheActiveProfile()
        {
            var model = new JillModel();
            JillProfile original = model.SelectedProfile;
            // This needs the device to have at least two profiles; with only one, First throws.
            JillProfile other = model.GetProfileList.First(p => p != original);

            // Assigning null is expected to be ignored and leave the earlier selection in place.
            model.SelectedProfile = null;
            Assert.Same(original, model.SelectedProfile);

            model.SelectedProfile = other;
            Assert.Equal(other.DeviceProfile.ProfileId, ActiveProfile().ProfileId);

            // With IsCallFromUI false the selection still changes, but the active profile on the
            // device must stay the one picked before.
            model.IsCallFromUI = false;
            model.SelectedProfile = original;
            model.IsCallFromUI = true;
            Assert.Same(original, model.SelectedProfile);
            Assert.Equal(other.DeviceProfile.ProfileId, ActiveProfile().ProfileId);

            model.IsCallFromRemoveProfile = true;
            model.SelectedProfile = original;
            model.IsCallFromRemoveProfile = false;
            Assert.Equal(other.DeviceProfile.ProfileId, ActiveProfile().ProfileId);

            // SelectedProfile already holds original here, so this expects that assigning the same
            // profile again, with both flags back at their defaults, still makes it active.
            model.SelectedProfile = original;
            Assert.Equal(original.DeviceProfile.ProfileId, ActiveProfile().ProfileId);
        }
    }
}
