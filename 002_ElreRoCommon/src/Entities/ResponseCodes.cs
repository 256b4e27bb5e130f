/*
 * Lists licence and activation results, numbered from 1000 upward.
 */
namespace ElreRo.Common.Entities
{
    public enum ResponseCodes
    {
        NotDefined = 0,
        /// <summary>
        /// Later members count up from here, so FullActive is 1001 and OtherError is 1010.
        /// </summary>
        FreeActive = 1000,
        FullActive,
        TrialActive,
        TrialExpired,
        FullExpired,
        NeedsOnlineCheck,
        NumberOfActivationsExceeded,
        ActivationKeyDisabled,
        ActivationKeyNotFound,
        ActivationDisabledOnDevice,
        OtherError,
    }
}
