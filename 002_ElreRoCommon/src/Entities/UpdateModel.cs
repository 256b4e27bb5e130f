/*
 * Carries the antimalware definitions status shown to the user: a state text, a button caption, a
 * date text and a definitions count, all stored through the base class's GetValue and SetValue.
 * New instances start with localized resource strings for the state and caption, an empty date,
 * and the count at its default.
 */
using ElreRo.Language;
using System;

namespace ElreRo.Common.Entities
{
    public class UpdateModel : PropertyChangedNotification
    {
        public UpdateModel()
        {
            this.VirusDefState = ElreRo.Language.Resources.AntiMalwareDefinitionsUpdate;
            this.ButtonCaption = ElreRo.Language.Resources.CheckForUpdates;
            this.VirusDefDate = "";
        }

        public string VirusDefState
        {
            get { return GetValue(() => VirusDefState); }
            set { SetValue(() => VirusDefState, value); }
        }

        public string ButtonCaption
        {
            get { return GetValue(() => ButtonCaption); }
            set { SetValue(() => ButtonCaption, value); }
        }

        public string VirusDefDate
        {
            get { return GetValue(() => VirusDefDate); }
            set { SetValue(() => VirusDefDate, value); }
        }

        public uint VirusDefCount
        {
            get { return GetValue(() => VirusDefCount); }
            set { SetValue(() => VirusDefCount, value); }
        }

        public override bool Equals(object obj)
        {
            // Equality is decided by reference or by matching GetHashCode results, never by
            // comparing the four stored values. GetHashCode defers to the base class.
            if (this == obj)
                return true;
            var value = obj as PropertyChangedNotification;
            if (value != null)
                return this.GetHashCode().Equals(value.GetHashCode());
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
