/*
 * Holds ten beam presets that can be saved to and loaded from JSON files, either all together as a
 * library or one bank at a time. The Browse methods only store a path the user picks. The Import
 * and Export methods take any path as an argument. Import checks the text for a "BeamLibrary" or
 * "BeamPreset" identifier, then fills this object or one bank in place with PopulateObject. Each
 * failure becomes an error dialog and a null return, so callers only test for null.
 */
using DigitalMicrophoneManager.Models.Extensions;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using System;
using System.IO;
using System.Linq;

namespace DigitalMicrophoneManager.Models
{
    public class BeamLibraryModel : DmmModel
    {
        /// <summary>
        /// Serialised with the library, so an exported library carries the "BeamLibrary" marker
        /// that ImportFromFileLibrary looks for.
        /// </summary>
        [JsonProperty]
        public string Identifier { get; } = "BeamLibrary";


        /// <summary>
        /// Not serialised; holds the last path chosen in BrowseLibraryPath.
        /// </summary>
        [JsonIgnore]
        public ReactiveProperty<string> BeamLibraryPath = new("");
        [JsonIgnore]
        public ReactiveProperty<string> BeamPresetPath = new("");
        /// <summary>
        /// The serialised bank list; the bankIndex given to the preset methods indexes it and must
        /// be below its count, ten after construction.
        /// </summary>
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXBeamSettingsModel>))]
        public ReactiveCollection<ZALNENIXBeamSettingsModel> BeamSettings = new();

        public BeamLibraryModel()
        {

            // Names banks 0 to 9, so bank 0 becomes "Preset 1" and bank 9 "Preset 10".
            foreach (int i in Enumerable.Range(0, 10))
            {
                ZALNENIXBeamSettingsModel setting = new ZALNENIXBeamSettingsModel();
                setting.BeamPresetName.Value = $"Preset {i + 1}";
                BeamSettings.Add(setting);
            }

        }

        public void BrowseLibraryPath()
        {
            //library
            var filter = string.Join('|',
                "Zone Layout Library Files(*.json)", "*.json"
                );
            // The filter joins a description and a pattern with '|', the pair format the dialog
            // expects; a null result means cancel, which leaves the stored path unchanged.
            string path = DmmFile.ShowOpenFileDialog(filter);
            if (path is null) { return; }
            BeamLibraryPath.Value = path;
        }
        public void BrowsePresetPath()
        {
            //preset
            var filter = string.Join('|',
                "Zone Layout Preset Files(*.json)", "*.json"
                );
            string path = DmmFile.ShowOpenFileDialog(filter);
            if (path is null) { return ; }
            BeamPresetPath.Value = path;
        }

        /// <summary>
        /// Returns jsonPath on success or null after showing InvalidDataError; a null or unreadable
        /// path throws in StreamReader and lands in the same catch.
        /// </summary>
        public string ImportFromFileLibrary(string jsonPath)
        {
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
                // Rejects text without the library identifier before anything in this object is
                // changed.
                if (!jsonText.HasIdentifier("BeamLibrary"))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                // Writes the JSON values into this existing object instead of creating a new one,
                // so members absent from the file keep their current values.
                JsonConvert.PopulateObject(
                    jsonText, this, CustomConvertSetting.Setting);

                return jsonPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }
        }
        /// <summary>
        /// Same steps as the library import, but it checks for "BeamPreset" and fills only
        /// BeamSettings[bankIndex]; an out-of-range index throws and is reported as invalid data.
        /// </summary>
        public string ImportFromFilePreset(int bankIndex, string jsonPath)
        {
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
                if (!jsonText.HasIdentifier("BeamPreset"))
                {
                    DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                    return null;
                }

                JsonConvert.PopulateObject(
                    jsonText, BeamSettings[bankIndex], CustomConvertSetting.Setting);

                return jsonPath;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.InvalidDataError);
                return null;
            }
        }

        /// <summary>
        /// A given path skips the save dialog; otherwise the library name is offered as the
        /// default, and cancelling returns null with nothing written.
        /// </summary>
        public string ExportToFileLibrary(string path = null)
        {
            try
            {
                //library
                var filter = string.Join('|',
                    "Zone Layout Library Files(*.json)", "*.json"
                    );
                var fileName = "ZALNENIX1061_Beam_Library";
                var result = path ?? DmmFile.ShowSaveFileDialog(filter, fileName);
                if (result is null) { return null; }

                //export
                var dataString = JsonConvert.SerializeObject(this, Formatting.None, CustomConvertSetting.Setting);
                // Writes Identifier and BeamSettings but not the two path properties, as
                // unindented JSON, replacing any existing file.
                File.WriteAllText(result, dataString);

                return result;
            }
            catch (Exception)
            {
                // Any failure, such as an unwritable path, shows the save error and returns null.
                DmmMessageDialog.Show(DmmDialogMessage.ProjectFileSaveFailedError);
                return null;
            }
        }
        /// <summary>
        /// Exports one bank and offers its preset name as the default file name; an out-of-range
        /// bankIndex throws and is reported as a save failure.
        /// </summary>
        public string ExportToFilePreset(int bankIndex, string path = null)
        {
            try
            {
                //preset
                var filter = string.Join('|',
                    "Zone Layout Preset Files(*.json)", "*.json"
                    );
                var fileName = $"{BeamSettings[bankIndex].BeamPresetName.Value}";
                var result = path ?? DmmFile.ShowSaveFileDialog(filter, fileName);
                if (result is null) { return null; }

                //export
                var dataString = JsonConvert.SerializeObject(BeamSettings[bankIndex], Formatting.None, CustomConvertSetting.Setting);
                File.WriteAllText(result, dataString);


                return result;
            }
            catch (Exception)
            {
                DmmMessageDialog.Show(DmmDialogMessage.ProjectFileSaveFailedError);
                return null;
            }
        }

        /// <summary>
        /// Empty override; this model does no child setup.
        /// </summary>
        public override void SetupChildren()
        {

        }
    }
}
