/*
 * Builds the view model behind the room editing surface. It turns the editor state and project
 * data into bindable reactive properties, collections and commands. Each subscription is
 * registered with Disposable so it ends with the view model. Rectangles drawn while a beam edit
 * mode is active pass through AddRectAreaCommand, which converts them to coordinates relative to
 * the selected microphone and adds them to that device's beam settings for the current preset.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Vector = System.Windows.Vector;

namespace DigitalMicrophoneManager.ViewModels
{
    public class RoomEditControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        public RoomEditControlViewModel(ProjectDataModel projectModel, EditorStateModel stateModel)
        {
            AddMicrophoneToRoomCenterCommand = new();
            CancelBeamAreaCommand = new();

            // Toolbar visibility and beam-edit state derive from the shared EditorStateModel, so
            // any other view that changes the selection or the beam edit mode updates these too.
            IsDeviceSelected = stateModel.CurrentSelectedDevice.Select(x => x is not null)
                .ToReadOnlyReactiveProperty<bool>().AddTo(Disposable);
            IsBeamEditing = stateModel.CurrentBeamEditMode.Select(x => x != BeamEditMode.Neutral)
                .ToReadOnlyReactiveProperty<bool>().AddTo(Disposable);
            // Until the edit mode first emits, the seed value is SeparateChannel; after that,
            // Neutral and any unlisted mode fall back to DynamicArea.
            CurrentBeamAreaType = stateModel.CurrentBeamEditMode.Select(x => x switch
            {
                BeamEditMode.AddDynamicArea => AreaType.DynamicArea,
                BeamEditMode.AddSeparateChannel => AreaType.SeparateChannel,
                BeamEditMode.AddExclusionArea => AreaType.ExclusionArea,
                BeamEditMode.AddCameraArea => AreaType.CameraArea,
                _ => AreaType.DynamicArea
            }).ToReadOnlyReactiveProperty(AreaType.SeparateChannel).AddTo(Disposable);

            // The toolbar takes 32 pixels only while a device is selected and collapses to 0
            // otherwise.
            DeviceToolbarHeight = IsDeviceSelected
                .Select(x => x ? 32 : 0)
                .ToReadOnlyReactiveProperty<int>().AddTo(Disposable);

            Microphones = projectModel.ZALNENIXDataList
                .ToReadOnlyReactiveCollection(m => new MicrophoneControlViewModel(m)).AddTo(Disposable);
            Speakers = projectModel.RoomDataModel.Value.RoomSpeakerMarkers.Value.Speakers
                .ToReadOnlyReactiveCollection(m => new SpeakerControlViewModel(m)).AddTo(Disposable);
            // Room Scale

            var (dw, dd, scale) =
                (projectModel.RoomDataModel.Value.RoomWidth, projectModel.RoomDataModel.Value.RoomDepth,
                    stateModel.CurrentZoomScaleFactor);
            RoomRectPixel = dw.CombineLatest(dd, scale, (w, d, s) => new Rect(3000, 3000, w.Pixel * s, d.Pixel * s))
                .ToReadOnlyReactiveProperty<Rect>().AddTo(Disposable);

            BaseSizePixel = RoomRectPixel.Select(x => x.Size).ToReadOnlyReactiveProperty<Size>();


            // Switch follows the most recent project, so the room rectangle tracks the current
            // project's width, depth and zoom. The room starts 3000 pixels in from the origin; for
            // example, a width of 1000 pixels at scale 0.5 gives Rect(3000, 3000, 500, …).
            RoomRectPixel = stateModel.CurrentProject
                .Select(x => x.RoomDataModel.Value.RoomWidth.CombineLatest(x.RoomDataModel.Value.RoomDepth, scale,
                    (w, d, s) => new Rect(3000, 3000, w.Pixel * s, d.Pixel * s)))
                .Switch()
                .ToReadOnlyReactiveProperty<Rect>()
                .AddTo(Disposable);
            // The scrollable canvas adds a 3000-pixel margin on every side of the room, so a 500 x
            // 400 room gives a 6500 x 6400 base size.
            BaseSizePixel = RoomRectPixel
                .Select(c => new Size(c.Size.Width + 6000, c.Size.Height + 6000))
                .ToReadOnlyReactiveProperty<Size>()
                .AddTo(Disposable);

            // These properties are two-way synchronised with the state model, so scroll position,
            // viewport rectangle, control size and zoom written by the view are visible to other
            // view models, and the reverse.
            RoomScrollPositionX = stateModel.RoomScrollPositionX.ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);
            RoomScrollPositionY = stateModel.RoomScrollPositionY.ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);
            RoomRectInScrollViewerPixel =
                stateModel.RoomRectInScrollViewerPixel.ToReactivePropertyAsSynchronized(p => p.Value).AddTo(Disposable);
            RoomEditControlSize = stateModel.RoomEditControlSizePixel.ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);
            DeviceTabState = stateModel.DeviceTabState.ToReadOnlyReactiveProperty(Enums.DeviceTabState.Beam).AddTo(Disposable);

            IsBackgroundImageEditing = stateModel.IsBackgroundEditMode
                .ToReadOnlyReactiveProperty(false)
                .AddTo(Disposable);
            ZoomScaleFactorPercentage = stateModel.CurrentZoomScaleFactorPercentage
                .ToReactivePropertyAsSynchronized(p => p.Value)
                .AddTo(Disposable);
            ScrollCenterNotifier = stateModel.ScrollCenterNotifier.ToReactiveProperty().AddTo(Disposable);
            IsSpeakerSettingEditing = stateModel.IsSpeakerEditMode.ToReadOnlyReactiveProperty(false).AddTo(Disposable);

            AddMicrophoneToRoomCenterCommand.Subscribe(async () =>
            {
                await projectModel.AddZALNENIXDeviceToScreenCenter(DeviceModelType.ZALNENIX1061DAN, null);
            }).AddTo(Disposable);

            // Deselecting is enabled only while no beam area is being edited, so a click on empty
            // space during drawing does not drop the device being edited.
            DeselectMicrophoneCommand = IsBeamEditing.Select(x => !x).ToReactiveCommand();

            DeselectMicrophoneCommand.Subscribe(() =>
            {
                stateModel.UpdateDeviceSelection(null, null);
            }).AddTo(Disposable);

            // Adding an area is enabled only while beam editing. The incoming Rect is in zoomed
            // screen pixels.
            AddRectAreaCommand = IsBeamEditing.ToReactiveCommand<Rect>();

            AddRectAreaCommand.Subscribe(rect =>
            {
                // With nothing selected, the drawn rectangle is ignored instead of reaching
                // CalcMicRelativeRect, which throws in that case.
                if (stateModel.CurrentSelectedDevice.Value is null) return;
                var beamSettings = stateModel.CurrentSelectedDevice.Value.CurrentPresetData.Value.BeamSettings.Value;

                var r = CalcMicRelativeRect(rect);

                // The area type follows the current edit mode. Neutral adds nothing, and an
                // unrecognised mode throws.
                switch (stateModel.CurrentBeamEditMode.Value)
                {
                    case BeamEditMode.AddDynamicArea:
                        beamSettings.AddDynamicArea(r);
                        break;
                    case BeamEditMode.AddSeparateChannel:
                        beamSettings.AddSeparateChArea(r);
                        break;
                    case BeamEditMode.AddExclusionArea:
                        beamSettings.AddExclusionArea(r);
                        break;
                    case BeamEditMode.AddCameraArea:
                        beamSettings.AddCameraArea(r);
                        break;
                    case BeamEditMode.Neutral:
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }).AddTo(Disposable);

            // Returning the mode to Neutral re-enables deselection and disables area drawing
            // through IsBeamEditing.
            CancelBeamAreaCommand.Subscribe(_ => { stateModel.CurrentBeamEditMode.Value = BeamEditMode.Neutral; })
                .AddTo(Disposable);
        }

        /// <summary>
        /// Reads the selection and zoom from EditorStateModel.Instance rather than the injected
        /// model. It divides the rectangle by the zoom and then shifts it by the device centre
        /// minus (250, 250). For example, rect (400, 600, 100, 50) at scale 2 becomes (200, 300,
        /// 50, 25). With the centre at (300, 300), the shift is (50, 50), giving (150, 250, 50,
        /// 25).
        /// </summary>
        private Rect CalcMicRelativeRect(Rect rect)
        {
            var model = EditorStateModel.Instance;
            var device = model?.CurrentSelectedDevice.Value;
            if (device is null) throw new ApplicationException("Current Device is Null.");


            var scale = model.CurrentZoomScaleFactor.Value;
            var area = new Rect(rect.X / scale, rect.Y / scale, rect.Width / scale, rect.Height / scale);
            var centerPoint = device.DeviceSetupData.Value.Center.Value.PixelPoint - new System.Windows.Point(250d, 250d);
            var r = new Rect(area.Location - centerPoint, area.Size);
            return r;
        }

        public ReadOnlyReactiveProperty<bool> IsDeviceSelected { get; }
        public ReadOnlyReactiveProperty<bool> IsBeamEditing { get; }

        public ReadOnlyReactiveProperty<AreaType> CurrentBeamAreaType { get; }

        public ReadOnlyReactiveProperty<int> DeviceToolbarHeight { get; }

        public ReadOnlyReactiveCollection<MicrophoneControlViewModel> Microphones { get; }

        /// <summary>
        /// The constructor assigns this property twice, and the project-following version built
        /// later is the one that remains.
        /// </summary>
        public ReadOnlyReactiveProperty<Rect> RoomRectPixel { get; set; }
        public ReadOnlyReactiveProperty<Size> BaseSizePixel { get; set; }
        public ReactiveProperty<Size> RoomEditControlSize { get; }
        public ReactiveProperty<double> RoomScrollPositionX { get; }
        public ReactiveProperty<double> RoomScrollPositionY { get; }
        public ReactiveProperty<Rect> RoomRectInScrollViewerPixel { get; }

        public ReadOnlyReactiveProperty<DeviceTabState> DeviceTabState { get; }
        public ReadOnlyReactiveProperty<bool> IsBackgroundImageEditing { get; }
        public ReactiveProperty<int> ZoomScaleFactorPercentage { get; }
        public ReactiveProperty<int> ScrollCenterNotifier { get; }

        public ReadOnlyReactiveCollection<SpeakerControlViewModel> Speakers { get; }
        public ReadOnlyReactiveProperty<bool> IsSpeakerSettingEditing { get; }

        public ReactiveCommand AddMicrophoneToRoomCenterCommand { get; }

        public ReactiveCommand DeselectMicrophoneCommand { get; }
        public ReactiveCommand<Rect> AddRectAreaCommand { get; }
        public ReactiveCommand CancelBeamAreaCommand { get; }

        /// <summary>
        /// Never assigned, so it stays false, and Prism removes this view from its region when it
        /// is deactivated.
        /// </summary>
        public bool KeepAlive { get; }
    }
}
