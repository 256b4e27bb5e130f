using System.Media;

namespace ElreRo
{
    /// <summary>
    /// Plays the system sounds for scan results, while enabled.
    /// </summary>
    public class SoundsManager
    {
        public static SoundsManager Instance { get; } = new SoundsManager();

        private bool _enabled = true;

        public void SetEnabled(bool enabled) => _enabled = enabled;

        public void PlaySuccess()
        {
            if (_enabled) SystemSounds.Asterisk.Play();
        }

        public void PlayThreatFound()
        {
            if (_enabled) SystemSounds.Exclamation.Play();
        }
    }
}
