/*
 * Holds boolean panel state: an Enabled and a Checked flag for each of the scan, anti-ransomware
 * and web options, plus a paused flag. No backing fields are declared here; each property passes a
 * lambda naming itself to the inherited GetValue and SetValue.
 */
namespace ElreRo.Common.Entities
{
    public class RealTimePanelModel : PropertyChangedNotification
    {
        /// <summary>
        /// Enabled and Checked are separate flags, so a box can be checked while disabled; nothing
        /// in this class ties one to the other.
        /// </summary>
        public bool ScanCheckBoxEnabled
        {
            get
            {
                return GetValue(() => ScanCheckBoxEnabled);
            }
            set
            {
                SetValue(() => ScanCheckBoxEnabled, value);
            }
        }

        public bool ScanCheckBoxChecked
        {
            get
            {
                return GetValue(() => ScanCheckBoxChecked);
            }
            set
            {
                SetValue(() => ScanCheckBoxChecked, value);
            }
        }

        public bool AntiRansomwareCheckBoxEnabled
        {
            get
            {
                return GetValue(() => AntiRansomwareCheckBoxEnabled);
            }
            set
            {
                SetValue(() => AntiRansomwareCheckBoxEnabled, value);
            }
        }

        /// <summary>
        /// This name lacks the CheckBox infix its siblings use, so any code referring to it by name
        /// must use this exact spelling.
        /// </summary>
        public bool AntiRansomwareChecked
        {
            get
            {
                return GetValue(() => AntiRansomwareChecked);
            }
            set
            {
                SetValue(() => AntiRansomwareChecked, value);
            }
        }

        public bool WebCheckBoxEnabled
        {
            get
            {
                return GetValue(() => WebCheckBoxEnabled);
            }
            set
            {
                SetValue(() => WebCheckBoxEnabled, value);
            }
        }

        public bool WebCheckBoxChecked
        {
            get
            {
                return GetValue(() => WebCheckBoxChecked);
            }
            set
            {
                SetValue(() => WebCheckBoxChecked, value);
            }
        }

        /// <summary>
        /// Nothing in this class links the paused flag to any of the three option pairs.
        /// </summary>
        public bool RealTimePaused
        {
            get
            {
                return GetValue(() => RealTimePaused);
            }
            set
            {
                SetValue(() => RealTimePaused, value);
            }
        }
    }
}
