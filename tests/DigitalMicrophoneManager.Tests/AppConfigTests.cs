using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.SettingParameters;
using Newtonsoft.Json.Linq;

namespace DigitalMicrophoneManager.Tests;

/// <summary>Config.json in a temporary config folder. Save runs ReactivePropertyConverter.WriteJson (WPF types): not here.</summary>
public class AppConfigTests : IDisposable
{
    readonly string? _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    readonly DirectoryInfo _folder = Directory.CreateTempSubdirectory();
    readonly ApplicationDataModel _app;

    public AppConfigTests()
    {
        // ConfigPath appends "\DorveNex\DMM\Config.json" to the (existing) folder: on Linux one file name.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder.CreateSubdirectory("config").FullName);
        _app = new ApplicationDataModel();
        Assert.StartsWith(_folder.FullName, _app.ConfigPath);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        _folder.Delete(true);
    }

    [Fact]
    public async Task StartMenuChoiceIsReadFromTheConfigFile()
    {
        // App.CreateShell opens MainWindow only when LoadAsync succeeds and IsShowTopMenu is false.
        Assert.False(await _app.LoadAsync());

        File.WriteAllText(_app.ConfigPath, """{"ApplicationConfig":{"IsShowTopMenu":false}}""");

        Assert.True(await _app.LoadAsync());
        Assert.False(_app.ApplicationConfig.IsShowTopMenu.Value);
    }

    [Fact]
    public async Task RecentProjectAlreadyListedKeepsItsPlace()
    {
        // The list is read back from Config.json; registering a listed path adds nothing.
        File.WriteAllText(_app.ConfigPath, """{"RecentOpenedProjectPaths":["b.dmmproj","a.dmmproj"]}""");
        Assert.True(await _app.LoadAsync());

        _app.RegisterRecentOpenedFile("a.dmmproj");

        Assert.Equal(["b.dmmproj", "a.dmmproj"], _app.RecentOpenedProjectPaths);
    }

    [Fact]
    public void SettingsDialogEditsACopyUntilApplied()
    {
        // The dialog edits a copy; Cancel asks while IsDirty; OK/Apply copies it back.
        // It first reloads Config.json, unawaited, on the UI thread that File > Recent Projects binds the list on:
        // the list is refilled there before the dialog goes on.
        File.WriteAllText(_app.ConfigPath, """{"RecentOpenedProjectPaths":["b.dmmproj","a.dmmproj"]}""");
        var threads = new List<int>();
        _app.RecentOpenedProjectPaths.CollectionChanged += (_, _) => threads.Add(Environment.CurrentManagedThreadId);
        _app.LoadAsync();
        Assert.Equal(["b.dmmproj", "a.dmmproj"], _app.RecentOpenedProjectPaths);
        Assert.All(threads, id => Assert.Equal(Environment.CurrentManagedThreadId, id));
        _app.LoadConfigForDialog();
        Assert.False(_app.IsDirty.Value);

        _app.ApplicationConfigForDialog.IsAutoReconnectEnabled.Value = true;
        Assert.True(_app.IsDirty.Value);
        Assert.False(_app.ApplicationConfig.IsAutoReconnectEnabled.Value);

        _app.SaveConfigForDialog();
        Assert.True(_app.ApplicationConfig.IsAutoReconnectEnabled.Value);
        Assert.False(_app.IsDirty.Value);
    }

    [Fact]
    public async Task BehaviorFileIsWrittenWithTheDefaultsOnlyWhenMissing()
    {
        // MainWindowViewModel reads ApplicationBehavior.json at start: a file it cannot read is kept as it is.
        var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\DorveNex\DMM\ApplicationBehavior.json";
        await new ApplicationBehavior().ReadFromFile();
        Assert.Equal(10000, (int)JObject.Parse(File.ReadAllText(path))["HttpTimeoutMs"]!);

        File.WriteAllText(path, """{"HttpTimeoutMs":9000,""");
        await new ApplicationBehavior().ReadFromFile();
        Assert.Equal("""{"HttpTimeoutMs":9000,""", File.ReadAllText(path));
    }
}
