using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using Newtonsoft.Json;

namespace DigitalMicrophoneManager.Tests;

// ProjectDataModel, the devices, their presets (ZALNENIXPresetSystemModel's brushes) and zones (Rect, Color),
// EditorStateModel and UndoManager (MessageBoxResult) need WPF assemblies at run time, which are absent here;
// these tests run the deepest parts of each job that do not. Beam presets copy zone settings by
// serializing them (ReactivePropertyConverter.WriteJson), so no part of them runs here.
public class ProjectModelTests
{
    [Fact]
    public void ProjectFilePresetAudioSettingsAreReadBack()
    {
        // DoDeserialize populates the models from Project.json through their property converters.
        // (Writing, DoSerialize, runs ReactivePropertyConverter.WriteJson, which tests for WPF Point/Rect/Size.)
        const string json = """
            {"DynamicChannelSetting":{"MicInputGain":12,"EQSettings":{"ExpertSetting":{"Band2":{"GainIndex":44}}}},
             "SeparateChannel3Setting":{"ChannelName":"Lectern"},"AnalogChannelSetting":{"InputSource":0},
             "IsAECEnabled":true,"IsNCEnabled":false,"ProcessingLevel":5,"IsAGCEnabled":true,"AGCTargetLevel":-4,"GainShareMode":1}
            """;
        var loaded = new ZALNENIXAudioInputSettingsModel();
        JsonConvert.PopulateObject(json, loaded);

        ModelTestData.AssertEdited(loaded);
    }

    [Fact]
    public void UndoStackKeepsTheLatestTwentySnapshots()
    {
        // UndoManager's undo stack, a Deque<Memento> of 20.
        var undoStack = new Deque<Memento>(20);
        var snapshots = Enumerable.Range(0, 21).Select(i => new Memento { Project = { ProjectName = $"step {i}" } }).ToList();
        snapshots.ForEach(undoStack.PushBack);

        Assert.Equal(20, undoStack.Count);
        Assert.Equal("step 20", undoStack.PopBack().Project.ProjectName);
        Assert.Equal("step 1", undoStack[0].Project.ProjectName);
    }

    [Fact]
    public void ZonesPastSixteenDynamicAreasAreRefused()
    {
        // The zones go through CartesianToPolar to the device's polar data, which takes at most 16 per kind.
        var zone = new CartesianToPolar.BeamArea { StateTypeDynamic = 1, StateHeight = 1.5, X1 = -1, X2 = 1, Y1 = -1, Y2 = 1 };
        var buffer = new CartesianToPolar.AngleStateBuffer();

        CartesianToPolar.Convert(Enumerable.Repeat(zone, 16).ToList(), new List<CartesianToPolar.CameraArea>(), 0, 0, ref buffer);
        Assert.Throws<ApplicationException>(() =>
            CartesianToPolar.Convert(Enumerable.Repeat(zone, 17).ToList(), new List<CartesianToPolar.CameraArea>(), 0, 0, ref buffer));
    }

    [Fact]
    public void SpeakersTakeTheLowestFreeKeyUpToSixteen()
    {
        // AddSpeaker keys a new speaker with IssueNewKey while IsIssuable. (It then selects it in EditorStateModel: WPF.)
        var markers = new RoomSpeakerMarkersModel();
        for (var i = 0; i < 20 && markers.IsIssuable.Value; i++)
        {
            markers.Speakers.Add(new SpeakerModel { Key = { Value = markers.IssueNewKey(markers.Speakers) } });
        }

        Assert.Equal(Enumerable.Range(1, 16), markers.Speakers.Select(s => s.Key.Value));
        markers.Speakers.RemoveAt(2);
        Assert.True(markers.IsIssuable.Value);
        Assert.Equal(3, markers.IssueNewKey(markers.Speakers));
    }

    [Fact]
    public void TalkerMarkersStopAtSixteenUntilCleared()
    {
        // MarkerPositionProvider numbers the markers AddMarker drops; ClearAllPositionMarkers resets it.
        // (The talker position itself is a WPF Point.)
        var provider = new MarkerPositionProvider();
        var issued = Enumerable.Range(0, 16).Select(_ => provider.Issue(new LengthPoint()).MarkerIndex).ToList();

        Assert.Equal(Enumerable.Range(1, 16), issued);
        Assert.False(provider.IsIssuable.Value);
        provider.Reset();
        Assert.True(provider.IsIssuable.Value);
        Assert.Equal(1, provider.Issue(new LengthPoint()).MarkerIndex);
    }
}
