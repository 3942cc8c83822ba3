/*
 * Exposes the app's saved preferences, last-entered readings, weather-request bookkeeping and
 * purchase details as static properties of one class. Each property is backed by a single key in
 * the platform settings store, reached through CrossSettings.Current. Every getter returns the
 * stored value, or a fixed default when the key has never been written. Every setter overwrites
 * the key at once, so there is no load or save step and the class holds no mutable state of its
 * own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;


namespace DewPoint
{
    public static class Settings
    {
        /// <summary>
        /// Key for GeneralSettings. The other properties use inline literals equal to their own
        /// names, but this key is named separately, so the stored key differs from the property
        /// name.
        /// </summary>
        const string SettingsKey = "settings_key";
        static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// Fetched anew on every access instead of being cached. The key strings, not the property
        /// names, tie a value to earlier runs, so editing a literal orphans whatever was saved
        /// under the old key.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string sVersion
        {
            get
            {
                // Version.ToString with three parts set yields "2.0.0", so a run with nothing
                // stored reports that text.
                System.Version v2_0_0 = new System.Version("2.0.0");

                return AppSettings.GetValueOrDefault("sVersion", v2_0_0.ToString());
            }
            set
            {
                AppSettings.AddOrUpdateValue("sVersion", value);
            }
        }

        public static bool HideNewFeatures
        {
            get
            {
                return AppSettings.GetValueOrDefault("HideNewFeatures", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("HideNewFeatures", value);
            }
        }

        public static bool HideFirstLocationNag
        {
            get
            {
                return AppSettings.GetValueOrDefault("HideFirstLocationNag", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("HideFirstLocationNag", value);
            }
        }

        public static string sUnits
        {
            get
            {
                return AppSettings.GetValueOrDefault("sUnits", "C");
            }
            set
            {
                AppSettings.AddOrUpdateValue("sUnits", value);
            }
        }

        /// <summary>
        /// Temperature and humidity are kept as text, not numbers, so callers must parse them. The
        /// defaults "76" and "61" come back until something is stored.
        /// </summary>
        public static string sTemp
        {
            get
            {
                return AppSettings.GetValueOrDefault("sTemp", "76");
            }
            set
            {
                AppSettings.AddOrUpdateValue("sTemp", value);
            }
        }

        public static string sRelHum
        {
            get
            {
                return AppSettings.GetValueOrDefault("sRelHum", "61");
            }
            set
            {
                AppSettings.AddOrUpdateValue("sRelHum", value);
            }
        }

        /// <summary>
        /// Stored as text in mph, as the weather service gives it; WindUnits picks the unit it is
        /// shown in when °C is chosen.
        /// </summary>
        public static string sWindSpeed
        {
            get
            {
                return AppSettings.GetValueOrDefault("sWindSpeed", "5");
            }
            set
            {
                AppSettings.AddOrUpdateValue("sWindSpeed", value);
            }
        }

        /// <summary>
        /// Its default text is "61", the same as sRelHum's.
        /// </summary>
        public static string sLocation
        {
            get
            {
                return AppSettings.GetValueOrDefault("sLocation", "61");
            }
            set
            {
                AppSettings.AddOrUpdateValue("sLocation", value);
            }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue when never set, so any comparison with a real date finds
        /// the unset value older.
        /// </summary>
        public static DateTime LastDateRetrieval
        { 
            get
            {
                return AppSettings.GetValueOrDefault("LastDateRetrieval", DateTime.MinValue);
            }
            set
            {
                AppSettings.AddOrUpdateValue("LastDateRetrieval", value);
            }
        
        }

        /// <summary>
        /// Default is one day after DateTime.MinValue. An unset value therefore differs from
        /// LastDateRetrieval's unset value while still preceding any real date.
        /// </summary>
        public static DateTime DateFirstWeatherDataRequest
        {
            get
            {
                return AppSettings.GetValueOrDefault("DateFirstWeatherDataRequest", DateTime.MinValue.AddDays(1));
            }
            set
            {
                AppSettings.AddOrUpdateValue("DateFirstWeatherDataRequest", value);
            }

        }

        /// <summary>
        /// Shares the MinValue-plus-one-day default, so while neither has been written the two
        /// request dates compare equal.
        /// </summary>
        public static DateTime DateLastDayRequest
        {
            get
            {
                return AppSettings.GetValueOrDefault("DateLastDayRequest", DateTime.MinValue.AddDays(1));
            }
            set
            {
                AppSettings.AddOrUpdateValue("DateLastDayRequest", value);
            }
        }

        /// <summary>
        /// Stored on its own and not linked to DateLastDayRequest here, so callers that move to a
        /// new day must clear it themselves.
        /// </summary>
        public static bool TodayAlreadyRequested
        {
            get
            {
                return AppSettings.GetValueOrDefault("TodayAlreadyRequested", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("TodayAlreadyRequested", value);
            }
        }

        /// <summary>
        /// Plain stored counter that starts at 0. Nothing here increments it or clears it on a new
        /// day, so callers write the new count themselves, for example reading 3 and storing 4.
        /// </summary>
        public static int NumberUsedToday
        { 
            get
            {
                return AppSettings.GetValueOrDefault("NumberUsedToday", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("NumberUsedToday", value);
            }
            
        }

        public static bool UpgradePurchased
        {
            get
            {
                return AppSettings.GetValueOrDefault("UpgradePurchased", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("UpgradePurchased", value);
            }
        }

        /// <summary>
        /// PurchaseId, PurchaseToken and PurchaseState each default to empty text rather than null
        /// and are written independently, so recording a purchase takes one write per property.
        /// </summary>
        public static string PurchaseId
        { 
            get
            {
                return AppSettings.GetValueOrDefault("PurchaseId", "");
            }
            set
            {
                AppSettings.AddOrUpdateValue("PurchaseId", value);
            }
      
        }

        public static string PurchaseToken
        {
            get
            {
                return AppSettings.GetValueOrDefault("PurchaseToken", "");
            }
            set
            {
                AppSettings.AddOrUpdateValue("PurchaseToken", value);
            }
        }

        public static string PurchaseState
        {
            get
            {
                return AppSettings.GetValueOrDefault("PurchaseState", "");
            }
            set
            {
                AppSettings.AddOrUpdateValue("PurchaseState", value);
            }
        }

        public static string LastIndoorTemp
        {
            get
            {
                return AppSettings.GetValueOrDefault("LastIndoorTemp", "75");
            }
            set
            {
                AppSettings.AddOrUpdateValue("LastIndoorTemp", value);
            }
        }

        public static bool HideEstimateIndoorHumidity
        {
            get
            {
                return AppSettings.GetValueOrDefault("HideEstimateIndoorHumidity", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("HideEstimateIndoorHumidity", value);
            }
        }

        public static bool ShowWetBulbOption
        { 
            get
            {
                return AppSettings.GetValueOrDefault("ShowWetBulbOption", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("ShowWetBulbOption", value);
            }
        
        }

        /// <summary>
        /// The default "Dew Point:" carries a trailing colon, so a stored choice is matched against
        /// that exact text.
        /// </summary>
        public static string CurrnetModeChoice
        { 
            get
            {
                return AppSettings.GetValueOrDefault("CurrnetModeChoice", "Dew Point:");
            }
            set
            {
                AppSettings.AddOrUpdateValue("CurrnetModeChoice", value);
            }
        }

        /// <summary>
        /// Default "KPM". Like sUnits, this is free text, and nothing here limits it to a fixed set
        /// of units.
        /// </summary>
        public static string WindUnits
        { 
            get
            {
                return AppSettings.GetValueOrDefault("WindUnits", "KPM");
            }
            set
            {
                AppSettings.AddOrUpdateValue("WindUnits", value);
            }
        }

        /// <summary>
        /// The only bool here whose unset value is true, so the feature starts enabled until it is
        /// set to false.
        /// </summary>
        public static bool EnableAutoWeatherDataFill
        {
            get
            {
                return AppSettings.GetValueOrDefault("EnableAutoWeatherDataFill", true);
            }
            set
            {
                AppSettings.AddOrUpdateValue("EnableAutoWeatherDataFill", value);
            }
        }

        /// <summary>
        /// Returns SettingsDefault, which is empty text, until a value is first written.
        /// </summary>
        public static string GeneralSettings
        {
            get
            {
                return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(SettingsKey, value);
            }
        }



        public static void ResetAppSettings()
        {

        }
    }
}
