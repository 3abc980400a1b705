/*
 * Turns talker position reports, given as elevation and rotation angles per channel, into planar
 * positions and lets the user place numbered markers at the current DOA position.
 * UpdateTalkerPositions fills seven reactive properties from a seven-entry list. AddMarker reads
 * the DOA entry and asks a container-resolved MarkerPositionProvider for the next numbered marker.
 * Any change of the editor's view level resets that numbering and clears the markers.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models.Network;
using Prism.Ioc;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Models.ZALNENIX;

/// <summary>
/// Pairs a stored position with the 1-based number it was issued under.
/// </summary>
public readonly struct MarkerPosition(LengthPoint position, int markerIndex) {
    public LengthPoint Position { get; } = position;
    public int MarkerIndex { get; } = markerIndex;
}

/// <summary>
/// Angles are in degrees. Only IsEnabled and the derived positions are exposed.
/// </summary>
public readonly struct TalkerPosition(bool isEnabled, int elevation, int rotation, int deviceRotation, double distanceFromMic) {
    public bool IsEnabled { get; } = isEnabled;
    private int Elevation { get; } = elevation;
    private int Rotation { get; } = rotation;
    private int DeviceRotation { get; } = deviceRotation;
    private double DistanceFromMic { get; } = distanceFromMic;

    /// <summary>
    /// Horizontal distance is DistanceFromMic divided by tan(elevation), along direction 90 +
    /// Rotation − DeviceRotation degrees, with y negated. Example: elevation 45, rotation 0, device
    /// rotation 0, distance 1000 gives direction 90°, so x ≈ 0 and y = −1000.
    /// </summary>
    public Point PositionMm {
        get {
            var elv = Elevation * Math.PI / 180;
            var rot = (90 + Rotation - DeviceRotation) * Math.PI / 180;
            var x = DistanceFromMic * Math.Cos(rot) / Math.Tan(elv);
            var y = -(DistanceFromMic * Math.Sin(rot) / Math.Tan(elv));
            return new Point(x, y);
        }
    }

    public LengthPoint Position => LengthPoint.FromMm(PositionMm);
}

public class MarkerPositionProvider {
    /// <summary>
    /// Numbering starts at 1. IsIssuable stays true while the next number is at most 16, so up to
    /// 16 markers can be issued before Reset.
    /// </summary>
    private ReactivePropertySlim<int> CurrentIndex { get; } = new(1);

    public ReadOnlyReactiveProperty<bool> IsIssuable;

    public MarkerPositionProvider() {
        IsIssuable = CurrentIndex.Select(x => x <= 16).ToReadOnlyReactiveProperty();
    }

    /// <summary>
    /// Does not check IsIssuable itself. Callers check it first, as AddMarker does.
    /// </summary>
    public MarkerPosition Issue(LengthPoint position) {
        var instance = new MarkerPosition(position, CurrentIndex.Value);
        CurrentIndex.Value += 1;
        return instance;
    }

    public void Reset() {
        CurrentIndex.Value = 1;
    }
}

public class ZALNENIXPositionMarkersModel : DmmModel {
    public ReactivePropertySlim<TalkerPosition> CurrentPositionDynamic { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionCh2 { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionCh3 { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionCh4 { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionCh5 { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionCh6 { get; }
    public ReactivePropertySlim<TalkerPosition> CurrentPositionDOA { get; }

    public ReactiveCollection<MarkerPosition> Markers { get; }

    public ZALNENIXPositionMarkersModel() {
        CurrentPositionDynamic = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionCh2 = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionCh3 = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionCh4 = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionCh5 = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionCh6 = new ReactivePropertySlim<TalkerPosition>();
        CurrentPositionDOA = new ReactivePropertySlim<TalkerPosition>();

        Markers = new ReactiveCollection<MarkerPosition>();

        var editor = EditorStateModel.Instance;
        // Without an editor instance, no reset subscription exists and markers are only cleared by
        // the caller.
        if (editor == null) return;

        // Resetting the provider alongside clearing the list keeps marker numbers starting from 1
        // again. AddTo ties the subscription's lifetime to this model.
        editor.CurrentViewLevel.Subscribe(_ => {
            ContainerLocator.Container.Resolve<MarkerPositionProvider>().Reset();
            Markers.Clear();
        }).AddTo(Disposable);
    }

    public void AddMarker() {
        var markerProvider = ContainerLocator.Container.Resolve<MarkerPositionProvider>();
        // Nothing is added when the DOA talker is disabled or all 16 numbers are used.
        if (!CurrentPositionDOA.Value.IsEnabled) return;
        if (!markerProvider.IsIssuable.Value) return;

        var posX = CurrentPositionDOA.Value.Position.X;
        var posY = CurrentPositionDOA.Value.Position.Y;

        // Both coordinates must lie within −5000 to 5000 mm inclusive. Otherwise the call is
        // ignored.
        if (posX < Length.FromMm(-5000) || Length.FromMm(5000) < posX) return;
        if (posY < Length.FromMm(-5000) || Length.FromMm(5000) < posY) return;

        Markers.Add(markerProvider.Issue(CurrentPositionDOA.Value.Position));
    }

    public void UpdateTalkerPositions(Network.CommandDataModel.TalkerPositionNotifyCommandParams positionParams, double distanceFromMic, int deviceRotation){

        // Captures deviceRotation and distanceFromMic so every channel is converted with the same
        // device settings.
        TalkerPosition Convert(Network.CommandDataModel.TalkerPositionNotifyCommandParams.TalkerPosition pos) {
            return new TalkerPosition(pos.IsTalking, pos.Elevation, pos.Rotation, deviceRotation, distanceFromMic);
        }

        // Any list not exactly seven long is ignored, leaving the previous positions in place.
        // Index 0 is dynamic, 1–5 are channels 2–6, and 6 is DOA.
        if (positionParams.TalkerPositionList.Count != 7) return;
        
        CurrentPositionDynamic.Value = Convert(positionParams.TalkerPositionList[0]);
        CurrentPositionCh2.Value = Convert(positionParams.TalkerPositionList[1]);
        CurrentPositionCh3.Value = Convert(positionParams.TalkerPositionList[2]);
        CurrentPositionCh4.Value = Convert(positionParams.TalkerPositionList[3]);
        CurrentPositionCh5.Value = Convert(positionParams.TalkerPositionList[4]);
        CurrentPositionCh6.Value = Convert(positionParams.TalkerPositionList[5]);
        CurrentPositionDOA.Value = Convert(positionParams.TalkerPositionList[6]);
    }

    public override void SetupChildren() {
        // No children to setup
    }
}
