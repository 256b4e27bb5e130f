namespace ElreRo.Common.Enums
{
    /// <summary>
    /// Negative values are single states, while positive values are bit flags that can combine, so
    /// Malware | Spam gives 0x11.
    /// </summary>
    public enum WebThreatType
    {
        Unavailable = -1,
        Virus = -2,
        Safe = -3,
        Malware = 0x00000001, // Software that is known to host harmful content or is designed to harm user experience.
        Phishing = 0x00000002, // Software that is known to host phishing content.
        Fraud = 0x00000004, // Software that is known to host fraudulent content.
        Untrusted = 0x00000008, // Software that is known to host untrusted content, and might be deceiving users in some way.
        Spam = 0x00000010, // Software that is known to host spam content.
        Unknown = 0x00000020,
        Pua = 0x00000040,
        Miner = 0x00000080,
    }
}
