/*
 * Holds application-wide settings in one shared instance: the device whose page is shown, set from
 * outside, the UI culture name, and key-to-text dictionaries read from the Jill.Strings resources,
 * for en-US and for the current UI culture.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Contract.Common;

namespace Ixtelin.Synapse3.Common
{
    public class ApplicationSetting
    {
        /// <summary>
        /// Made once, when the type is first used, and returned by every call to
        /// GetApplicationSettingInstance, so a CurrentDevice set by one caller is seen by all.
        /// </summary>
        static readonly ApplicationSetting instance = new ApplicationSetting();
        static readonly ResourceManager strings = new ResourceManager("Jill.Strings", typeof(ApplicationSetting).Assembly);

        public static ApplicationSetting GetApplicationSettingInstance()
        {
            return instance;
        }

        // The device whose page is shown; set at start-up.
        public DeviceInfo CurrentDevice { get; set; }

        // Name of the UI culture, such as "en-US".
        public string CurrentCulture
        {
            get { return CultureInfo.CurrentUICulture.Name; }
        }

        public Dictionary<string, string> EnglishDictionary
        {
            get { return ReadStrings(CultureInfo.GetCultureInfo("en-US")); }
        }

        // The strings for the current UI culture.
        public Dictionary<string, string> OthersDictionary
        {
            get { return ReadStrings(CultureInfo.CurrentUICulture); }
        }

        static Dictionary<string, string> ReadStrings(CultureInfo culture)
        {
            // Builds a new dictionary on each call; with tryParents true, a culture without its
            // own table, such as fr-CA, falls back to a parent culture's table.
            return strings.GetResourceSet(culture, true, true).Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (string)e.Value);
        }
    }
}
