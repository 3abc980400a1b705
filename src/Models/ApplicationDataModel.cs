/*
 * Holds the application settings and the recently opened project list, saved as JSON in the user's
 * application data folder. The settings dialog edits a separate copy, ApplicationConfigForDialog,
 * whose changes set IsDirty; LoadConfigForDialog copies live settings into it and
 * SaveConfigForDialog copies them back, both clearing IsDirty. Save writes the serialized object,
 * and LoadAsync populates this instance from the file.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Serialize;
using Newtonsoft.Json;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Models
{
    public class ApplicationDataModel
    {
        /// <summary>
        /// Upper bound kept by RegisterRecentOpenedFile.
        /// </summary>
        public const int RecentOpenedProjectCountMax = 5;

        public readonly string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                            "\\DorveNex\\DMM\\Config.json";

        [JsonProperty]
        public ApplicationConfigModelContent ApplicationConfig = new();

        /// <summary>
        /// Not serialized, so dialog edits reach the file only after SaveConfigForDialog copies
        /// them into ApplicationConfig.
        /// </summary>
        [JsonIgnore] public ApplicationConfigModelContent ApplicationConfigForDialog = new();

        [JsonConverter(typeof(ReactiveCollectionConverter<string>))]
        public ReactiveCollection<string> RecentOpenedProjectPaths { get; } = new();

        [JsonIgnore] public ReactivePropertySlim<bool> IsDirty { get; } = new(false);

        /// <summary>
        /// ReactivePropertySlim raises its current value on subscribe by default, so IsDirty is
        /// already true after construction until LoadConfigForDialog clears it.
        /// </summary>
        public ApplicationDataModel()
        {
            ApplicationConfigForDialog.IsShowTopMenu.Subscribe(_ => IsDirty.Value = true);
            ApplicationConfigForDialog.IsAutoReconnectEnabled.Subscribe(_ => IsDirty.Value = true);
            ApplicationConfigForDialog.AutoReconnectDataDirection.Subscribe(_ => IsDirty.Value = true);
            ApplicationConfigForDialog.FileDownloadLocation.Subscribe(_ => IsDirty.Value = true);
            ApplicationConfigForDialog.DefaultDataSyncDirection.Subscribe(_ => IsDirty.Value = true);
        }

        /// <summary>
        /// The folder is created first because writing fails when it is missing; CreateDirectory
        /// does nothing if it exists. Write errors propagate, so true means the file was written.
        /// </summary>
        public async Task<bool> Save()
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DorveNex\\DMM");
            await File.WriteAllTextAsync(ConfigPath, JsonConvert.SerializeObject(this)).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Any failure, such as a missing file or bad JSON, returns false and leaves current values
        /// in place.
        /// </summary>
        public async Task<bool> LoadAsync()
        {
            try
            {
                // Read on the caller's thread: the settings dialog calls this on the UI thread without awaiting,
                // and File > Recent Projects binds RecentOpenedProjectPaths, which this refills.
                JsonConvert.PopulateObject(File.ReadAllText(ConfigPath), this);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The copies can fire the dirty subscriptions, so IsDirty is cleared after them, not
        /// before.
        /// </summary>
        public void LoadConfigForDialog()
        {
            ApplicationConfigForDialog.IsAutoReconnectEnabled.Value = ApplicationConfig.IsAutoReconnectEnabled.Value;
            ApplicationConfigForDialog.AutoReconnectDataDirection.Value = ApplicationConfig.AutoReconnectDataDirection.Value;
            ApplicationConfigForDialog.IsShowTopMenu.Value = ApplicationConfig.IsShowTopMenu.Value;
            ApplicationConfigForDialog.FileDownloadLocation.Value = ApplicationConfig.FileDownloadLocation.Value;
            ApplicationConfigForDialog.DefaultDataSyncDirection.Value = ApplicationConfig.DefaultDataSyncDirection.Value;
            IsDirty.Value = false;
        }

        public void SaveConfigForDialog()
        {
            ApplicationConfig.IsAutoReconnectEnabled.Value = ApplicationConfigForDialog.IsAutoReconnectEnabled.Value;
            ApplicationConfig.AutoReconnectDataDirection.Value = ApplicationConfigForDialog.AutoReconnectDataDirection.Value;
            ApplicationConfig.IsShowTopMenu.Value = ApplicationConfigForDialog.IsShowTopMenu.Value;
            ApplicationConfig.FileDownloadLocation.Value = ApplicationConfigForDialog.FileDownloadLocation.Value;
            ApplicationConfig.DefaultDataSyncDirection.Value = ApplicationConfigForDialog.DefaultDataSyncDirection.Value;
            IsDirty.Value = false;
        }


        /// <summary>
        /// A path already in the list is ignored and keeps its place; a new one goes first, and
        /// with six entries the oldest, last one is dropped.
        /// </summary>
        public void RegisterRecentOpenedFile(string filePath)
        {
            if (RecentOpenedProjectPaths.Contains(filePath))
            {
                return;
            }

            RecentOpenedProjectPaths.Insert(0, filePath);
            if (RecentOpenedProjectPaths.Count > RecentOpenedProjectCountMax)
            {
                RecentOpenedProjectPaths.RemoveAt(RecentOpenedProjectPaths.Count - 1);
            }

            // Blocks until the file is written; Save's ConfigureAwait(false) lets it finish
            // without the calling thread.
            _ = Save().Result;
        }
    }

    public class ApplicationConfigModelContent
    {
        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsAutoReconnectEnabled { get; } = new(false);

        [JsonConverter(typeof(ReactivePropertyConverter<DataSyncDirection>))]
        public ReactivePropertySlim<DataSyncDirection> AutoReconnectDataDirection { get; } = new(DataSyncDirection.DeviceToApp);

        [JsonConverter(typeof(ReactivePropertyConverter<DefaultSyncDirection>))]
        public ReactivePropertySlim<DefaultSyncDirection> DefaultDataSyncDirection { get; } = new(DefaultSyncDirection.Unset);

        [JsonConverter(typeof(ReactivePropertyConverter<bool>))]
        public ReactivePropertySlim<bool> IsShowTopMenu { get; } = new(true);

        [JsonConverter(typeof(ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> FileDownloadLocation { get; } = new("");

        public ApplicationConfigModelContent()
        {
            // Overrides the empty initial value with the Downloads folder under the user profile;
            // a loaded config replaces it.
            FileDownloadLocation.Value = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\Downloads";
        }
    }
}
