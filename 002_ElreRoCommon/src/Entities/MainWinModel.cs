/*
 * Holds one observable main-window flag, GameMode, stored through the inherited GetValue/SetValue.
 */
using System.Xml.Serialization;

namespace ElreRo.Common.Entities
{
    public class MainWinModel : PropertyChangedNotification
    {
        public bool GameMode
        {
            get { return GetValue(() => GameMode); }
            set { SetValue(() => GameMode, value); }
        }
    }
}
