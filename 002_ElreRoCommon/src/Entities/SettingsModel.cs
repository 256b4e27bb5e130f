/*
 * Holds the application's settings and license-derived state as properties stored through the base
 * class's GetValue and SetValue, and compares two snapshots of them. Setting License decrypts it
 * through LicenseValidator and fills AppStatus and TrialUntil. The decryption uses a one-entry
 * cache that all instances share. RtChange and WebChange sort the difference between this model
 * and another into restart, pause, simple or no change, and they check the most disruptive kind
 * first. SetValuesFrom copies every property from another model, but once SDK is set it skips the
 * properties marked OnlyGuiChange, so those keep their local values.
 */
using ElreRo.Common.Attributes;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Common.LicenseHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.ComponentModel;
using ElreRo.Common.Enums;

namespace ElreRo.Common.Entities
{
    public class SettingsModel : PropertyChangedNotification
    {

        /// <summary>
        /// OnlyGuiChange marks the properties that SetValuesFrom stops copying once IsReady is
        /// true. Unmarked ones such as UpdateModel, License, SDK and RealTimePausedTill are copied
        /// on every call.
        /// </summary>
        [OnlyGuiChange]
        public bool SmartScan
        {
            get { return GetValue(() => SmartScan); }
            set { SetValue(() => SmartScan, value); }
        }

        [OnlyGuiChange]
        public bool ScanArchives
        {
            get { return GetValue(() => ScanArchives); }
            set { SetValue(() => ScanArchives, value); }
        }

        [OnlyGuiChange]
        public bool ScanEmails
        {
            get { return GetValue(() => ScanEmails); }
            set { SetValue(() => ScanEmails, value); }
        }

        [OnlyGuiChange]
        public bool DeepScan
        {
            get { return GetValue(() => DeepScan); }
            set { SetValue(() => DeepScan, value); }
        }

        [OnlyGuiChange]
        public bool ScanCookies
        {
            get { return GetValue(() => ScanCookies); }
            set { SetValue(() => ScanCookies, value); }
        }

        [OnlyGuiChange]
        public bool ScanRegistry
        {
            get { return GetValue(() => ScanRegistry); }
            set { SetValue(() => ScanRegistry, value); }
        }

        [OnlyGuiChange]
        public bool ScanProcesses
        {
            get { return GetValue(() => ScanProcesses); }
            set { SetValue(() => ScanProcesses, value); }
        }

        [OnlyGuiChange]
        public bool GameMode
        {
            get { return GetValue(() => GameMode); }
            set { SetValue(() => GameMode, value); }
        }

        [OnlyGuiChange]
        public bool SoundsOff
        {
            get { return GetValue(() => SoundsOff); }
            set { SetValue(() => SoundsOff, value); }
        }

        [OnlyGuiChange]
        public bool EnableScanActions
        {
            get { return GetValue(() => EnableScanActions); }
            set { SetValue(() => EnableScanActions, value); }
        }

        [OnlyGuiChange]
        public ScanAction ScanAction
        {
            get { return GetValue(() => ScanAction); }
            set { SetValue(() => ScanAction, value); }
        }

        [OnlyGuiChange]
        public UpdateType UpdateType
        {
            get { return GetValue(() => UpdateType); }
            set { SetValue(() => UpdateType, value); }
        }

        public UpdateModel UpdateModel
        {
            get { return GetValue(() => UpdateModel); }
            set { SetValue(() => UpdateModel, value); }
        }

        [OnlyGuiChange]
        public List<string> ProtectedPaths
        {
            get { return GetValue(() => ProtectedPaths); }
            set { SetValue(() => ProtectedPaths, value); }
        }

        [OnlyGuiChange]
        public List<string> TrustedPaths
        {
            get { return GetValue(() => TrustedPaths); }
            set { SetValue(() => TrustedPaths, value); }
        }

        [OnlyGuiChange]
        public OnDemandModel ScheduledScan
        {
            get { return GetValue(() => ScheduledScan); }
            set { SetValue(() => ScheduledScan, value); }
        }

        /// <summary>
        /// RtChange compares this value on its own. If it differs and nothing forces a restart, the
        /// result is RtChangeType.Pause.
        /// </summary>
        public DateTime? RealTimePausedTill
        {
            get { return GetValue(() => RealTimePausedTill); }
            set { SetValue(() => RealTimePausedTill, value); }
        }

        public DateTime? LastAppUpdateCheck
        {
            get { return GetValue(() => LastAppUpdateCheck); }
            set { SetValue(() => LastAppUpdateCheck, value); }
        }

        [OnlyGuiChange]
        public UpdateType AppUpdateType
        {
            get { return GetValue(() => AppUpdateType); }
            set { SetValue(() => AppUpdateType, value); }
        }

        /// <summary>
        /// Equals, RtChange and WebChange do not look at this value, so two models that differ only
        /// here still compare equal and report no change.
        /// </summary>
        [OnlyGuiChange]
        public int UnsaveChanges
        {
            get { return GetValue(() => UnsaveChanges); }
            set { SetValue(() => UnsaveChanges, value); }
        }

        /// <summary>
        /// Each real flip of RealTimeScanEnabled gets a fresh Guid here, and Equals compares it.
        /// Turning the flag off and back on therefore leaves the model unequal to one that never
        /// changed, even though the flag matches.
        /// </summary>
        [OnlyGuiChange]
        // Read from JSON after RealTimeScanEnabled, whose setter makes a new hash.
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public Guid RealTimeScanChangeHash
        {
            get { return GetValue(() => RealTimeScanChangeHash); }
            set { SetValue(() => RealTimeScanChangeHash, value); }
        }

        [OnlyGuiChange]
        public bool RealTimeScanEnabled
        {
            get { return GetValue(() => RealTimeScanEnabled); }
            set
            {
                // The hash is renewed only on an actual change, and before the new value is
                // stored. Setting the same value twice keeps the hash.
                if (this.RealTimeScanEnabled != value)
                {
                    this.RealTimeScanChangeHash = Guid.NewGuid();
                }

                SetValue(() => RealTimeScanEnabled, value);
            }
        }

        [OnlyGuiChange]
        public bool AntiRansomwareEnabled
        {
            get { return GetValue(() => AntiRansomwareEnabled); }
            set { SetValue(() => AntiRansomwareEnabled, value); }
        }

        [OnlyGuiChange]
        public bool WebProtectionEnabled
        {
            get { return GetValue(() => WebProtectionEnabled); }
            set { SetValue(() => WebProtectionEnabled, value); }
        }

        [OnlyGuiChange]
        public bool WebProtectionProtectEmails
        {
            get { return GetValue(() => WebProtectionProtectEmails); }
            set { SetValue(() => WebProtectionProtectEmails, value); }
        }

        public bool ScheduledScanEnabled
        {
            get { return GetValue(() => ScheduledScanEnabled); }
            set { SetValue(() => ScheduledScanEnabled, value); }
        }

        [OnlyGuiChange]
        public bool PremiumWasBrought
        {
            get { return GetValue(() => PremiumWasBrought); }
            set { SetValue(() => PremiumWasBrought, value); }
        }

        public string SrcId
        {
            get { return GetValue(() => SrcId); }
            set { SetValue(() => SrcId, value); }
        }

        /// <summary>
        /// The AppStatus getter and the License setter both lock this object, so a read waits while
        /// a license change is recomputing the status.
        /// </summary>
        private object _appStatusGetterLock = new object();
        /// <summary>
        /// This stays null until a License different from the stored one has been set, and the
        /// getter maps null to Free.
        /// </summary>
        private AppStatus? _appStatus = null;
        public AppStatus AppStatus
        {
            get
            {
                lock (_appStatusGetterLock)
                {
                    if (this._appStatus != null)
                        return this._appStatus.Value;
                    else
                        return AppStatus.Free;  
                }        
            }
        }

        /// <summary>
        /// These fields are static, so the one-entry cache is shared by every SettingsModel. A
        /// license equal to the last one seen by any instance is not decrypted again.
        /// </summary>
        private static string _lastLicense;
        private static AppStatus _lastAppStatus;
        /// <summary>
        /// Returns the status for License and sets TrialUntil on this instance only on a cache
        /// miss. Example: instance A is given license X and decrypts it. Instance B is then given
        /// X, receives the cached status, and its TrialUntil is not written. Before any call the
        /// cache holds null, so passing null returns the default AppStatus without decrypting.
        /// </summary>
        private AppStatus GetAppStatus(string License)
        {
            if (_lastLicense != License)
            {
                _lastLicense = License;

                var licenceInfo = LicenseValidator.Decrypt(License);
                if (licenceInfo != null)
                {
                    TrialUntil = licenceInfo.valid_until_ms.ConvertToUTCDate();
                    _lastAppStatus = licenceInfo.GetAppStatus();

                    return _lastAppStatus;
                }
                else
                {
                    // A null result from Decrypt counts as Free and clears TrialUntil. The license
                    // string is still cached, so giving the same string again returns Free without
                    // decrypting.
                    TrialUntil = null;
                    _lastAppStatus = AppStatus.Free;
                    return _lastAppStatus;
                }
            }
            else
            {
                return _lastAppStatus;
            }
        }


        public DateTime? TrialStart
        {
            get { return GetValue(() => TrialStart); }
            set { SetValue(() => TrialStart, value); }
        }

        [OnlyGuiChange]
        public bool? SendAnonymousInfo
        {
            get { return GetValue(() => SendAnonymousInfo); }
            set { SetValue(() => SendAnonymousInfo, value); }
        }

        public DateTime? TrialUntil
        {
            get { return GetValue(() => TrialUntil); }
            set { SetValue(() => TrialUntil, value); }
        }

     

        /// <summary>
        /// Recomputes the cached AppStatus, under the status lock, only when the new value differs
        /// from the stored one.
        /// </summary>
        public string License
        {
            get { return GetValue(() => License); }
            set {
                lock (_appStatusGetterLock)
                {
                    var oldLicense = GetValue(() => License);
                    // A null stored license is treated as empty so that Equals can be called on
                    // it. Setting empty over null therefore counts as no change and leaves
                    // AppStatus untouched, which is Free if it was never computed.
                    oldLicense = string.IsNullOrEmpty(oldLicense) ? string.Empty : oldLicense;


                    // Setting null over any value counts as a change, because no string equals
                    // null, so GetAppStatus(null) runs.
                    if (!oldLicense.Equals(value))
                    {
                        // The status is computed from the incoming value before that value is
                        // stored.
                        this._appStatus = this.GetAppStatus(value);
                    }

                    SetValue(() => License, value);
                }
            }
        } 

        public DateTime? LastKeysUpdate
        {
            get { return GetValue(() => LastKeysUpdate); }
            set { SetValue(() => LastKeysUpdate, value); }
        }

        public string ARW
        {
            get { return GetValue(() => ARW); }
            set { SetValue(() => ARW, value); }
        }

        public string DCI
        {
            get { return GetValue(() => DCI); }
            set { SetValue(() => DCI, value); }
        }

        public string SDK
        {
            get { return GetValue(() => SDK); }
            set { SetValue(() => SDK, value); }
        }

        public string URL
        {
            get { return GetValue(() => URL); }
            set { SetValue(() => URL, value); }
        }

        public string EnginePath
        {
            get { return GetValue(() => EnginePath); }
            set { SetValue(() => EnginePath, value); }
        }

        [OnlyGuiChange]
        public bool? LaunchAtStart
        {
            get { return GetValue(() => LaunchAtStart); }
            set { SetValue(() => LaunchAtStart, value); }
        }

        public bool Restart
        {
            get { return GetValue(() => Restart); }
            set { SetValue(() => Restart, value); }
        }

        public bool NotifyTrialExpired
        {
            get { return GetValue(() => NotifyTrialExpired); }
            set { SetValue(() => NotifyTrialExpired, value); }
        }

        #region Ctor
        /// <summary>
        /// Setting License to empty here leaves AppStatus at Free, because empty over an unset
        /// license is no change. The last step gives each new model its own change hash, so two
        /// freshly constructed models do not compare equal.
        /// </summary>
        public SettingsModel()
        {
            this.SmartScan = true;
            this.ScanArchives = true;
            this.ScanEmails = true;
            this.DeepScan = false;
            this.ScanCookies = true;
            this.ScanRegistry = true;
            this.ScanProcesses = true;
            this.GameMode = false;
            this.SoundsOff = false;
            this.ScanAction = ScanAction.Auto;
            this.UpdateType = UpdateType.Auto;
            this.ProtectedPaths = new List<string>();
            this.TrustedPaths = new List<string>();
            this.RealTimeScanEnabled = false;
            this.AntiRansomwareEnabled = false;
            this.WebProtectionEnabled = false;
            this.WebProtectionProtectEmails = false;
            this.ScheduledScanEnabled = false;
            this.ScheduledScan = new OnDemandModel();
            this.UpdateModel = new UpdateModel();
            this.EnableScanActions = false;
            this.License = string.Empty;
            this.SrcId = string.Empty;
            this.AppUpdateType = UpdateType.NotDefined;
            // This is set last, after RealTimeScanEnabled, so the hash is fresh whether or not
            // that setter already renewed it.
            this.RealTimeScanChangeHash = Guid.NewGuid();
        }
        #endregion

        /// <summary>
        /// SetValuesFrom uses this check to decide whether OnlyGuiChange properties are copied.
        /// </summary>
        public bool IsReady()
        {
            return !string.IsNullOrEmpty(this.SDK);
        }

        /// <summary>
        /// Compares every stored setting except UpdateModel and UnsaveChanges, plus the derived
        /// AppStatus. The path lists are compared in order through SequenceEqual, so the same paths
        /// in a different order are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objSettings = obj as SettingsModel;
            if (objSettings != null)
            {
                // Writes through the argument's License setter, turning a null license into empty
                // so the final License.Equals call cannot be made on null. Empty over null is no
                // change, so the argument's status is not recomputed.
                objSettings.License = string.IsNullOrEmpty(objSettings.License) ? String.Empty : objSettings.License;

                if (objSettings.SmartScan == SmartScan && 
                    objSettings.ScanArchives == ScanArchives && 
                    objSettings.ScanEmails == ScanEmails &&
                    objSettings.DeepScan == DeepScan &&
                    objSettings.ScanCookies == ScanCookies &&
                    objSettings.ScanRegistry == ScanRegistry &&
                    objSettings.ScanProcesses == ScanProcesses && 
                    objSettings.GameMode == GameMode &&
                    objSettings.SoundsOff == SoundsOff &&
                    objSettings.EnableScanActions == EnableScanActions &&
                    objSettings.ScanAction == ScanAction &&
                    objSettings.UpdateType == UpdateType &&
                    objSettings.ProtectedPaths.SequenceEqual(ProtectedPaths) &&
                    objSettings.TrustedPaths.SequenceEqual(TrustedPaths) &&
                    objSettings.RealTimeScanEnabled == RealTimeScanEnabled && 
                    objSettings.RealTimeScanChangeHash == this.RealTimeScanChangeHash &&
                    objSettings.AntiRansomwareEnabled == AntiRansomwareEnabled &&
                    objSettings.WebProtectionEnabled == WebProtectionEnabled &&
                    objSettings.WebProtectionProtectEmails == WebProtectionProtectEmails &&
                    objSettings.ScheduledScanEnabled == ScheduledScanEnabled &&
                    objSettings.PremiumWasBrought == PremiumWasBrought &&
                    objSettings.ScheduledScan.Equals(this.ScheduledScan) &&
                    objSettings.LastKeysUpdate == this.LastKeysUpdate &&
                    objSettings.ARW == this.ARW &&
                    objSettings.DCI == this.DCI &&
                    objSettings.SDK == this.SDK &&
                    objSettings.URL == this.URL &&
                    objSettings.SrcId == this.SrcId &&
                    objSettings.Restart == this.Restart &&
                    objSettings.AppStatus == this.AppStatus &&
                    objSettings.TrialStart.Equals(this.TrialStart) &&
                    objSettings.TrialUntil.Equals(this.TrialUntil) &&
                    objSettings.License.Equals(this.License) &&
                    objSettings.EnginePath == this.EnginePath &&
                    objSettings.SendAnonymousInfo == this.SendAnonymousInfo &&
                    objSettings.LaunchAtStart == this.LaunchAtStart &&
                    objSettings.RealTimePausedTill == this.RealTimePausedTill &&
                    objSettings.LastAppUpdateCheck == this.LastAppUpdateCheck &&
                    objSettings.AppUpdateType == this.AppUpdateType &&
                    objSettings.NotifyTrialExpired == this.NotifyTrialExpired
                    )
                    return true;
            }

            return false;
        }

        public bool IsPremiumFeaturesAvailable()
        {
            // Only Premium and Trial unlock premium features; Free and any other status give
            // false.
            var protectList = new AppStatus[] { AppStatus.Premium, AppStatus.Trial };

            if (protectList.Contains(AppStatus))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The checks run from most to least disruptive, and the first hit wins. Example: if SDK
        /// and RealTimePausedTill both differ, the result is Restart, not Pause. A null model also
        /// means Restart. ScanCookies, ScanRegistry, ScanProcesses and GameMode are not checked, so
        /// differing only in them gives NoChange.
        /// </summary>
        public RtChangeType RtChange(SettingsModel model)
        {
            if (model == null || this.AppStatus != model.AppStatus || this.EnginePath != model.EnginePath || this.SDK != model.SDK || this.ARW != model.ARW)
                return RtChangeType.Restart;

            if (this.RealTimePausedTill != model.RealTimePausedTill)
                return RtChangeType.Pause;

            // The Simple check covers scan options, the two protection flags and the path lists.
            // The lists compare in order, so reordering TrustedPaths counts as a change.
            if (this.SmartScan != model.SmartScan ||
                this.ScanArchives != model.ScanArchives ||
                this.ScanEmails != model.ScanEmails ||
                this.DeepScan != model.DeepScan ||
                this.EnableScanActions != model.EnableScanActions ||
                this.ScanAction != model.ScanAction ||
                !this.ProtectedPaths.SequenceEqual(model.ProtectedPaths) ||
                !this.TrustedPaths.SequenceEqual(model.TrustedPaths) ||
                this.RealTimeScanEnabled != model.RealTimeScanEnabled ||
                this.AntiRansomwareEnabled != model.AntiRansomwareEnabled)
                return RtChangeType.Simple;

            return RtChangeType.NoChange;
        }

        public WebChangeType WebChange(SettingsModel model)
        {
            // Any difference in status, DCI, SDK, URL or either web protection flag means Restart,
            // as does a null model. There is no lighter kind of change here.
            if (model == null || this.AppStatus != model.AppStatus || this.DCI != model.DCI || this.SDK != model.SDK || this.URL != model.URL ||
                this.WebProtectionProtectEmails != model.WebProtectionProtectEmails || this.WebProtectionEnabled != model.WebProtectionEnabled)
                return WebChangeType.Restart;

            return WebChangeType.NoChange;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Set values from source model to this model
        /// </summary>
        /// <param name="source">Source model</param>
        public void SetValuesFrom(SettingsModel source)
        {
            // A null source leaves this model unchanged.
            if(source != null)
            {
                // Readiness is read once before copying, so OnlyGuiChange properties are still
                // copied in this call even if the copy fills SDK. Example: a model with an empty
                // SDK takes every property from source, and a later call then skips the marked
                // ones.
                var isReady = this.IsReady();

                // The properties come from source's runtime type and are written to this model by
                // name through SetValue, not through this class's own setters.
                PropertyInfo[] props = source.GetType().GetProperties();
                for (int i = 0; i < props.Length; i++)
                {
                    var prop = props[i];

                        //Skip settings that only the gui changes once the application is ready
                        if (!isReady || !prop.GetCustomAttributes(typeof(OnlyGuiChange), false).Any())
                           this.SetValue(prop.Name, prop.GetValue(source));
                 
                }
            }
        }




    }
}
