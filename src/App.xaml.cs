/*
 * Picks the first connected device as the current one on startup, then opens a fixed-size window
 * showing the mouse page.
 */
using System.Linq;
using System.Windows;
using Contract.Common;
using Ixtelin.Synapse3.Advanced.View;
using Ixtelin.Synapse3.Common;

namespace Ixtelin.Synapse3
{
    public partial class App : Application
    {
        /// <summary>
        /// First throws when no device is listed, so the window is then never shown.
        /// </summary>
        void OnStartup(object sender, StartupEventArgs e)
        {
            // The page's models read the current device as they are created.
            ApplicationSetting.GetApplicationSettingInstance().CurrentDevice = new DevicesClient().GetConnectedDevices().First();
            new Window() { Title = "Mouse", Width = 900, Height = 560, Content = new JillView() }.Show();
        }
    }
}
