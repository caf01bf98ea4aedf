using System;
using System.Collections.Generic;
using System.Linq;

namespace Draderel.Common.Settings
{
    public class FeedbackSettings : SettingsBase
    {
        public List<string> Keys => GetSettings().Keys.ToList();

        public void Add(string key)
        {
            SetSetting(key, null);
        }

        public void Remove(string key)
        {
            RemoveSetting(key);
        }

        public void SetValid(string key, bool valid)
        {
            // A valid key stores null; an invalid one stores the current local time as text.
            SetSetting(key, valid ? null : DateTime.Now.ToString());
        }
    }
}
