/*
 * Parses a JSON text with Newtonsoft and checks top-level keys: whether Identifier matches,
 * whether ModelName fits a device data model, and whether SystemSettings allow sending general or
 * network settings to the device. Each method parses the text anew and turns any exception into a
 * fixed result instead of throwing. The attribute stores a firmware version string together with a
 * default value.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using DigitalMicrophoneManager.Models.Network.HttpCommandDataModel;

namespace DigitalMicrophoneManager.Models.Extensions
{
    /// <summary>
    /// AllowMultiple lets one property carry several version and default pairs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class ParametricReleaseFWVersionAttribute : Attribute
    {
        public string CompatibleFWVersion;
        public object DefaultValue;
        public ParametricReleaseFWVersionAttribute(string version, object defaultValue)
        {
            this.CompatibleFWVersion = version;
            this.DefaultValue = defaultValue;
        }
    }

    public static class DmmJson
    {
        /// <summary>
        /// Returns true only when the text parses to a JSON object whose top-level Identifier, as
        /// text, equals identifier exactly and case-sensitively; a non-object root, a missing key
        /// or a parse error all give false.
        /// </summary>
        public static bool HasIdentifier(this string jsonText, string identifier)
        {
            try
            {
                JObject json = JsonConvert.DeserializeObject(jsonText) as JObject;
                if (json == null) return false;

                json.TryGetValue("Identifier", out var ident);
                if (ident == null || ident.ToString() != identifier)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True means the file does not fit the device: a failed parse, a non-object root or a
        /// missing ModelName all return true, and only the accepted cases below return false.
        /// </summary>
        public static bool ExistsModelTypeError(this string jsonText, ZALNENIXDeviceDataModel deviceDataModel)
        {
            try
            {
                JObject json = JsonConvert.DeserializeObject(jsonText) as JObject;
                if (json == null) return true;

                json.TryGetValue("ModelName", out var val);
                if (val == null)
                {
                    return true;
                }

                //1080チェック(既存jsonを読み込んだ場合は空もしくは1061が入ってるので読み込みのため条件に追加)
                if ((Enums.DeviceModelType.Refresh == deviceDataModel.ModelType.Value))
                {
                    // For a Refresh model type, an empty name or this fixed name is also accepted;
                    // e.g. a file with ModelName "" read into a Refresh device returns false,
                    // while any other differing name skips this block and reaches the final return
                    // true.
                    if ((val.ToString() == "") || (val.ToString() == "ZALNENIX1061DAN") || (deviceDataModel.ModelName.Value == val.ToString()))
                    {
                        return false;
                    }
                }
                else
                {
                    // Every other model type needs an exact, case-sensitive match with
                    // deviceDataModel.ModelName.Value.
                    return (deviceDataModel.ModelName.Value == val.ToString()) ? false : true;
                }
            }
            catch (Exception)
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Defaults to true and returns false only on a parse failure, a non-object root, a missing
        /// SystemSettings, or an IsSendGeneralSettingsToDevice that is null or reads "False". A
        /// JSON false renders as "False" and stops sending, but a lower-case string "false" does
        /// not match and returns true, as do a missing key and a non-object SystemSettings.
        /// </summary>
        public static bool NeedsSendGeneralSettings(this string jsonText, ZALNENIXDeviceDataModel deviceDataModel)
        {
            try
            {
                JObject json = JsonConvert.DeserializeObject(jsonText) as JObject;
                if (json == null) return false;

                json.TryGetValue("SystemSettings", out var val);
                if (val == null)
                {
                    return false;
                }
                JObject ss = val as JObject;

                if (ss != null)
                {
                    if (ss.TryGetValue("IsSendGeneralSettingsToDevice", out var SCisSendGS))
                    {
                        if (SCisSendGS == null)
                        {
                            return false;
                        }
                        else if (SCisSendGS.ToString() == "False")
                        {
                            return false; //一般設定項目送信しない
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rules as NeedsSendGeneralSettings, applied to the IsSendNetworkSettingsToDevice key
        /// under SystemSettings.
        /// </summary>
        public static bool NeedsSendNetworkSettings(this string jsonText, ZALNENIXDeviceDataModel deviceDataModel)
        {
            try
            {
                JObject json = JsonConvert.DeserializeObject(jsonText) as JObject;
                if (json == null) return false;

                json.TryGetValue("SystemSettings", out var val);
                if (val == null)
                {
                    return false;
                }

                JObject ss = val as JObject;

                if (ss != null)
                {
                    if (ss.TryGetValue("IsSendNetworkSettingsToDevice", out var SCisSendNS))
                    {
                        if (SCisSendNS == null)
                        {
                            return false;
                        }
                        else if (SCisSendNS.ToString() == "False")
                        {
                            return false; //ネットワーク設定項目送信しない
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
