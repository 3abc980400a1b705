/*
 * Keeps twenty four-band EQ presets and converts them to and from a JSON layout that it builds by
 * hand with JObject rather than by serialising the model. A file holds an "EQLIB" object with
 * version, count and eqtype, plus entries "EQ1" to "EQn". Each entry has a name and four bands of
 * frequency, gain and Q indexes with an optional filter type. The ImportFromFile methods read the
 * text, and the private ImportEQ methods check the count and bands before copying values into the
 * existing ExpertSetting models. The ExportToFile methods write what the BuildEQ methods produce.
 * Public methods signal failure with a null return.
 */
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.ZALNENIX.Audio;
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.IO;
using System.Linq;

namespace DigitalMicrophoneManager.Models
{
    public class EQLibraryModel: DmmModel
    {
        [JsonProperty]
        public string Identifier { get; } = "EQLibrary";


        /// <summary>
        /// Neither path is serialised; each holds the last file chosen by its Browse method and
        /// keeps its old value when the dialog is cancelled.
        /// </summary>
        [JsonIgnore]
        public ReactiveProperty<string> EQLibraryPath = new("");
        [JsonIgnore]
        public ReactiveProperty<string> EQPresetPath = new("");
        
        /// <summary>
        /// The bankIndex given to the preset methods indexes this list, which holds twenty entries
        /// after construction, the exact number the library import demands.
        /// </summary>
        [JsonConverter(typeof(ReactiveCollectionConverter<ATNDEQSettingsModel>))]
        public ReactiveCollection<ATNDEQSettingsModel> EQSettings = new();


        public EQLibraryModel()
        { 
            // Creates banks 0 to 19; for i = 4 the name is "EQ Preset 5".
            foreach(int i in Enumerable.Range(0,20))
            {
                ATNDEQSettingsModel setting = new ATNDEQSettingsModel();
                setting.ExpertSetting.Value.PresetName.Value = $"EQ Preset {i+1}";
                EQSettings.Add(setting);
            }
        }

        /// <summary>
        /// Only stores the chosen path; importing is a separate call.
        /// </summary>
        public void BrowseLibraryPath()
        {
            //library
            var filter = string.Join('|',
                "EQ Library Files(*.json)", "*.json"
                );
            string path = DmmFile.ShowOpenFileDialog(filter);
            if (path is null) { return; }
            EQLibraryPath.Value = path;
        }

        

        public void BrowsePresetPath()
        {
            //preset
            var filter = string.Join('|',
                "EQ Preset Files(*.json)", "*.json"
                );
            string path = DmmFile.ShowOpenFileDialog(filter);
            if (path is null) { return; }
            EQPresetPath.Value = path;
        }
        
        /// <summary>
        /// Returns jsonPath on success. Read errors and exceptions show InvalidDataError. A file
        /// that parses but fails the format checks returns null with no dialog here, because
        /// ImportEQLibraryFromJson only reports false.
        /// </summary>
        public string ImportFromFileLibrary(string jsonPath)
        {
            //json import
            try
            {
                string jsonText = "";
                using (StreamReader reader = new(jsonPath))
                {
                    jsonText = reader.ReadToEnd();
                }

                if (string.IsNullOrEmpty(jsonText))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                if (!ImportEQLibraryFromJson(jsonText))
                {
                    return null;
                }

                return jsonPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }
        }
        /// <summary>
        /// Same flow as the library import for one bank. An out-of-range bankIndex throws inside
        /// the helper's try, so it comes back as false with no dialog.
        /// </summary>
        public string ImportFromFilePreset(int bankIndex, string jsonPath)
        {
            //json import
            try
            {
                string jsonText = "";
                using (StreamReader reader = new(jsonPath))
                {
                    jsonText = reader.ReadToEnd();
                }

                if (string.IsNullOrEmpty(jsonText))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                if (!ImportEQPresetFromJson(jsonText, bankIndex))
                {
                    return null;
                }

                return jsonPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }
        }
        /// <summary>
        /// A given path skips the save dialog, and cancelling the dialog returns null with nothing
        /// written; an existing file is overwritten.
        /// </summary>
        public string ExportToFileLibrary(string path = null)
        {
            try
            {
                //library
                var filter = string.Join('|',
                    "EQ Library Files(*.json)", "*.json"
                    );
                var fileName = "ZALNENIX1061_4Band_Library";
                var result = path ?? DmmFile.ShowSaveFileDialog(filter, fileName);
                if (result is null){ return null; }


                //JObject creation
                var dataString = BuildEQLibraryJson();
                File.WriteAllText(result, dataString);
                

                return result;
            }
            catch (Exception)
            {
                // The save error is shown with a continuation that does nothing.
                DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.ProjectFileSaveFailedError, () => { });
                return null;
            }
        }
        /// <summary>
        /// Writes one bank as a file whose count is 1, the form ImportFromFilePreset accepts, and
        /// offers the preset's name as the default file name.
        /// </summary>
        public string ExportToFilePreset(int bankIndex, string path = null)
        {
            try
            {
                //preset
                var filter = string.Join('|',
                    "EQ Preset Files(*.json)", "*.json"
                    );
                var fileName = $"{EQSettings[bankIndex].ExpertSetting.Value.PresetName.Value}";
                var result = path ?? DmmFile.ShowSaveFileDialog(filter, fileName);
                if (result is null) { return null; }


                //JObject creation
                var dataString = BuildEQPresetJson(bankIndex);
                File.WriteAllText(result, dataString);


                return result;
            }
            catch (Exception)
            {
                DmmMessageDialog.ShowWithContinuation(DmmDialogMessage.ProjectFileSaveFailedError, () => { });
                return null;
            }
        }

        public override void SetupChildren()
        {
        }




        /// <summary>
        /// Accepts only JSON whose EQLIB count is 1 and reads entry "EQ1"; the version, eqtype,
        /// index and enabled fields in the file are not read.
        /// </summary>
        private bool ImportEQPresetFromJson(string jsonText, int index)
        {
            // If the top-level value is not an object, this cast throws outside the try below, so
            // the caller's catch shows InvalidDataError.
            JObject data = (JObject)JsonConvert.DeserializeObject(jsonText);
            if (data == null)
            {
                return false;
            }


            //json read
            try
            {
                // A missing "EQLIB", "count" or "EQ1" gives a null token, and the next access on
                // it throws, which the catch turns into false.
                JToken eqLib = data["EQLIB"];
                //read eq list count
                var libCount = eqLib["count"].Value<int>();
                if (libCount != 1) { return false; }


                //copy eq band as json to object
                EQSettingToExport exSetting = eqLib["EQ1"].ToObject<EQSettingToExport>();
                // Checks all four bands before any value is written, so an entry with a null band
                // leaves the bank unchanged.
                if (exSetting.Band1 == null || exSetting.Band2 == null || exSetting.Band3 == null || exSetting.Band4 == null) { return false; }

                //apply to model
                var model = EQSettings[index].ExpertSetting.Value;

                // A band or band field missing from the file deserialises to its defaults, so
                // these lines copy 0 rather than failing.
                model.Band1.Value.FrequencyIndex.Value = exSetting.Band1.Frequency;
                model.Band1.Value.GainIndex.Value = exSetting.Band1.Gain;
                model.Band1.Value.QValueIndex.Value = exSetting.Band1.Qvalue;
                // The filter type is optional: when absent the bank keeps its current filter type,
                // and when present the int is cast to EQFilterType as is.
                if (exSetting.Band1.FilterType != null) { model.Band1.Value.FilterType.Value = (EQFilterType)exSetting.Band1.FilterType; }

                model.Band2.Value.FrequencyIndex.Value = exSetting.Band2.Frequency;
                model.Band2.Value.GainIndex.Value = exSetting.Band2.Gain;
                model.Band2.Value.QValueIndex.Value = exSetting.Band2.Qvalue;
                if (exSetting.Band2.FilterType != null) { model.Band2.Value.FilterType.Value = (EQFilterType)exSetting.Band2.FilterType; }
                
                model.Band3.Value.FrequencyIndex.Value = exSetting.Band3.Frequency;
                model.Band3.Value.GainIndex.Value = exSetting.Band3.Gain;
                model.Band3.Value.QValueIndex.Value = exSetting.Band3.Qvalue;
                if (exSetting.Band3.FilterType != null) { model.Band3.Value.FilterType.Value = (EQFilterType)exSetting.Band3.FilterType; }

                model.Band4.Value.FrequencyIndex.Value = exSetting.Band4.Frequency;
                model.Band4.Value.GainIndex.Value = exSetting.Band4.Gain;
                model.Band4.Value.QValueIndex.Value = exSetting.Band4.Qvalue;
                if (exSetting.Band4.FilterType != null) { model.Band4.Value.FilterType.Value = (EQFilterType)exSetting.Band4.FilterType; }

                // A name key missing from the file arrives as EQSettingToExport's default empty
                // name.
                model.PresetName.Value = exSetting.Name;
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Library counterpart that requires count 20 and entries "EQ1" to "EQ20", mapping entry n
        /// to bank n-1; for example "EQ7" goes to EQSettings[6].
        /// </summary>
        private bool ImportEQLibraryFromJson(string jsonText)
        {
            JObject data = (JObject)JsonConvert.DeserializeObject(jsonText);
            if (data == null)
            {
                return false;
            }


            //json read
            try
            { 
                JToken eqLib = data["EQLIB"];
                //read eq list count
                var libCount = eqLib["count"].Value<int>();
                if (libCount != 20) { return false; }


                //copy eq bands as json to objects
                var exSettings = Enumerable.Range(0, 20).Select(i => eqLib[$"EQ{i + 1}"].ToObject<EQSettingToExport>()).ToArray();
                if (exSettings.Any(s => s.Band1 == null || s.Band2 == null || s.Band3 == null || s.Band4 == null)) { return false; }

                //foreach eq list
                foreach (var index in Enumerable.Range(0, 20))
                {
                    EQSettingToExport exSetting = exSettings[index];

                    //apply to model
                    var model = EQSettings[index].ExpertSetting.Value;

                    model.Band1.Value.FrequencyIndex.Value = exSetting.Band1.Frequency;
                    model.Band1.Value.GainIndex.Value = exSetting.Band1.Gain;
                    model.Band1.Value.QValueIndex.Value = exSetting.Band1.Qvalue;
                    // Same optional filter-type rule as the preset import.
                    if (exSetting.Band1.FilterType != null) { model.Band1.Value.FilterType.Value = (EQFilterType)exSetting.Band1.FilterType; }

                    model.Band2.Value.FrequencyIndex.Value = exSetting.Band2.Frequency;
                    model.Band2.Value.GainIndex.Value = exSetting.Band2.Gain;
                    model.Band2.Value.QValueIndex.Value = exSetting.Band2.Qvalue;
                    if (exSetting.Band2.FilterType != null) { model.Band2.Value.FilterType.Value = (EQFilterType)exSetting.Band2.FilterType; }

                    model.Band3.Value.FrequencyIndex.Value = exSetting.Band3.Frequency;
                    model.Band3.Value.GainIndex.Value = exSetting.Band3.Gain;
                    model.Band3.Value.QValueIndex.Value = exSetting.Band3.Qvalue;
                    if (exSetting.Band3.FilterType != null) { model.Band3.Value.FilterType.Value = (EQFilterType)exSetting.Band3.FilterType; }

                    model.Band4.Value.FrequencyIndex.Value = exSetting.Band4.Frequency;
                    model.Band4.Value.GainIndex.Value = exSetting.Band4.Gain;
                    model.Band4.Value.QValueIndex.Value = exSetting.Band4.Qvalue;
                    if (exSetting.Band4.FilterType != null) { model.Band4.Value.FilterType.Value = (EQFilterType)exSetting.Band4.FilterType; }

                    model.PresetName.Value = exSetting.Name;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Builds a one-entry file with version 0, count 1 and eqtype 4. The bank is stored under
        /// "EQ1" whatever its index, with index 0 and enabled 1 in the entry.
        /// </summary>
        private string BuildEQPresetJson(int index)
        {
            // The nested initializer sets Count on the EqLib instance that EQLibraryToExportBase
            // already creates, so that default instance must stay in place.
            JObject jsonData = JObject.FromObject(new EQLibraryToExportBase() { EqLib = { Count = 1 } });

            var expertSetting = EQSettings[index].ExpertSetting.Value;
            EQSettingToExport saveModel = new();

            var settingBand1 = expertSetting.Band1.Value;
            saveModel.Band1.Frequency = settingBand1.FrequencyIndex.Value;
            saveModel.Band1.Gain = settingBand1.GainIndex.Value;
            saveModel.Band1.Qvalue = settingBand1.QValueIndex.Value;
            // The filter type is always set here, so exported files always carry "filtertype" even
            // though the import treats it as optional.
            saveModel.Band1.FilterType = (int)settingBand1.FilterType.Value;

            var settingBand2 = expertSetting.Band2.Value;
            saveModel.Band2.Frequency = settingBand2.FrequencyIndex.Value;
            saveModel.Band2.Gain = settingBand2.GainIndex.Value;
            saveModel.Band2.Qvalue = settingBand2.QValueIndex.Value;
            saveModel.Band2.FilterType = (int)settingBand2.FilterType.Value;

            var settingBand3 = expertSetting.Band3.Value;
            saveModel.Band3.Frequency = settingBand3.FrequencyIndex.Value;
            saveModel.Band3.Gain = settingBand3.GainIndex.Value;
            saveModel.Band3.Qvalue = settingBand3.QValueIndex.Value;
            saveModel.Band3.FilterType = (int)settingBand3.FilterType.Value;

            var settingBand4 = expertSetting.Band4.Value;
            saveModel.Band4.Frequency = settingBand4.FrequencyIndex.Value;
            saveModel.Band4.Gain = settingBand4.GainIndex.Value;
            saveModel.Band4.Qvalue = settingBand4.QValueIndex.Value;
            saveModel.Band4.FilterType = (int)settingBand4.FilterType.Value;

            saveModel.Name = expertSetting.PresetName.Value;

            // Adds EQ1 as a new property of the EQLIB object, after the header fields.
            jsonData["EQLIB"]["EQ1"] = JObject.FromObject(saveModel);




            // JToken.ToString() produces indented JSON.
            return jsonData.ToString();


        }

        /// <summary>
        /// Writes count as the current list size and bank i under "EQ{i+1}". With twenty banks the
        /// keys run from EQ1 to EQ20, matching what ImportEQLibraryFromJson requires.
        /// </summary>
        private string BuildEQLibraryJson()
        {
            JObject jsonData = JObject.FromObject(new EQLibraryToExportBase() { EqLib = { Count = EQSettings.Count } });

            foreach (var eqIndex in Enumerable.Range(0, EQSettings.Count))
            {
                var expertSetting = EQSettings[eqIndex].ExpertSetting.Value;

                EQSettingToExport saveModel = new();
                
                var settingBand1 = expertSetting.Band1.Value;
                saveModel.Band1.Frequency = settingBand1.FrequencyIndex.Value;
                saveModel.Band1.Gain = settingBand1.GainIndex.Value;
                saveModel.Band1.Qvalue = settingBand1.QValueIndex.Value;
                saveModel.Band1.FilterType = (int)settingBand1.FilterType.Value;

                var settingBand2 = expertSetting.Band2.Value;
                saveModel.Band2.Frequency = settingBand2.FrequencyIndex.Value;
                saveModel.Band2.Gain = settingBand2.GainIndex.Value;
                saveModel.Band2.Qvalue = settingBand2.QValueIndex.Value;
                saveModel.Band2.FilterType = (int)settingBand2.FilterType.Value;

                var settingBand3 = expertSetting.Band3.Value;
                saveModel.Band3.Frequency = settingBand3.FrequencyIndex.Value;
                saveModel.Band3.Gain = settingBand3.GainIndex.Value;
                saveModel.Band3.Qvalue = settingBand3.QValueIndex.Value;
                saveModel.Band3.FilterType = (int)settingBand3.FilterType.Value;

                var settingBand4 = expertSetting.Band4.Value;
                saveModel.Band4.Frequency = settingBand4.FrequencyIndex.Value;
                saveModel.Band4.Gain = settingBand4.GainIndex.Value;
                saveModel.Band4.Qvalue = settingBand4.QValueIndex.Value;
                saveModel.Band4.FilterType = (int)settingBand4.FilterType.Value;

                saveModel.Name = expertSetting.PresetName.Value;

                jsonData["EQLIB"][$"EQ{eqIndex + 1}"] = JObject.FromObject(saveModel);

            }

            return jsonData.ToString();
        }




        /// <summary>
        /// Mirrors the file's top level and is used only to create the header JObject.
        /// </summary>
        private class EQLibraryToExportBase
        {
            [JsonProperty("EQLIB")]
            public EQLibraryToExport EqLib { get; set; } = new();
        }
        /// <summary>
        /// Header fields: version stays 0 and eqtype is 4 on every export.
        /// </summary>
        private class EQLibraryToExport
        {
            [JsonProperty("version")]
            public int Version { get; set; }

            [JsonProperty("count")]
            public int Count { get; set; }

            [JsonProperty("eqtype")]
            public int EqType { get; set; } = 4;
        }
        /// <summary>
        /// One entry as written and read; the band initialisers give a new instance four zeroed
        /// bands ready to fill.
        /// </summary>
        private class EQSettingToExport
        {
            [JsonProperty("index")]
            public int Index { get; set; }

            /// <summary>
            /// Always written as 1 and not read back by the import.
            /// </summary>
            [JsonProperty("enabled")]
            public int Enabled { get; set; } = 1;

            [JsonProperty("name")]
            public string Name { get; set; } = "";

            [JsonProperty("band1")]
            public EQBandToExport Band1 { get; set; } = new();

            [JsonProperty("band2")]
            public EQBandToExport Band2 { get; set; } = new();

            [JsonProperty("band3")]
            public EQBandToExport Band3 { get; set; } = new();

            [JsonProperty("band4")]
            public EQBandToExport Band4 { get; set; } = new();
        }
        private class EQBandToExport
        {
            [JsonProperty("frequency")]
            public int Frequency { get; set; }

            [JsonProperty("gain")]
            public int Gain { get; set; }

            [JsonProperty("qvalue")]
            public int Qvalue { get; set; }

            /// <summary>
            /// Ignore omits a null filter type when writing and leaves it null when the key is
            /// absent on reading, which is how the import knows to keep the current filter type.
            /// </summary>
            [JsonProperty("filtertype", NullValueHandling = NullValueHandling.Ignore)]
            public int? FilterType { get; set; }

            /// <summary>
            /// Written as 1 for each band and never read back.
            /// </summary>
            [JsonProperty("enabled")]
            public int Enabled { get; set; } = 1;
        }
    }
}
