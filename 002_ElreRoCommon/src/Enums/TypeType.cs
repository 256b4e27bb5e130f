/*
 * Lists the kinds of item a finding can refer to, in numbered groups.
 */
namespace ElreRo.Common.Enums
{
    public enum TypeType
    {
        File,
        BootSector,
        Process,
        RegistryKey,
        Cookie,
        Mime,
        Stream,
        MailBoxElement,
        Image = 20,
        Icon,
        Sound,
        Video,
        Other,
        SpamAds = 999,
        Extension = 998,
        Unknown = -1,
        /// <summary>
        /// RESOLVE takes 25, the value right after Other at 24.
        /// </summary>
        RESOLVE = 25
    }
}
