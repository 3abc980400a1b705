/*
 * Declares the bindable state and commands of the camera area panel. Most properties start as
 * empty placeholders that the constructor in the other part replaces whenever a camera area is
 * selected. Rectangle text fields carry LengthValidation attributes, and the apply logic uses
 * those same ranges. Because KeepAlive is false, Prism removes the view from its region once it is
 * deactivated.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq.Expressions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Regions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Resources;
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models.Undo;

namespace DigitalMicrophoneManager.ViewModels
{
    public partial class CameraAreaPanelControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        /// <summary>
        /// Both selections mirror EditorStateModel and are read-only here; edits go through the
        /// area model instead.
        /// </summary>
        public ReadOnlyReactiveProperty<ZALNENIXDeviceDataModel> CurrentDevice { get; }
        public ReadOnlyReactiveProperty<ZALNENIXBeamAreaModel> CurrentArea { get; }

        public ReactiveProperty<string> TitleLabelText { get; set; } = new();
        /// <summary>
        /// A 0-based index that stands for the 1-based camera group number.
        /// </summary>
        public ReactiveProperty<int> CameraGroupNumberSelectedIndex { get; set; } = new();
        public ReactiveProperty<int> CameraPresetNumberSelectedIndex { get; set; } = new();
        public ReactiveProperty<bool> IsLocked { get; set; } = new();

        /// <summary>
        /// The first pair of bounds is in millimeters and the second in feet, both applied to room
        /// coordinates after the device center offset.
        /// </summary>
        [LengthValidation(-100000.0, 100000.0, -328.1, 328.1)]
        public ReactiveProperty<string> PositionXString { get; set; } = new();

        [LengthValidation(-100000.0, 100000.0, -328.1, 328.1)]
        public ReactiveProperty<string> PositionYString { get; set; } = new();
        public ReactiveProperty<string> PositionHeightString { get; set; } = new();

        /// <summary>
        /// The minimum size of 100 mm, or 0.3 ft, keeps width and depth positive.
        /// </summary>
        [LengthValidation(100.0, 100000.0, 0.3, 328.1)]
        public ReactiveProperty<string> SizeWidthString { get; set; } = new();

        [LengthValidation(100.0, 100000.0, 0.3, 328.1)]
        public ReactiveProperty<string> SizeDepthString { get; set; } = new();
        public ReactiveProperty<string> PositionLabelString { get; set; } = new();
        public ReactiveProperty<string> SizeLabelString { get; set; } = new();
        public ReactiveProperty<bool> IsCameraPresetEnabled { get; }

        // Commands
        public ReactiveCommand ApplyTextBoxCommand { get; set; }
        public ReactiveCommand ApplyZCommand { get; set; }
        public ReactiveCommand EraseCommand { get; set; } = new();
        /// <summary>
        /// Carries the selected index from the view as its int parameter.
        /// </summary>
        public ReactiveCommand<int> CameraGroupChangeCommand { get; set; } = new();
        public ReactiveCommand<int> CameraPresetChangeCommand { get; set; } = new();

        /// <summary>
        /// False tells Prism not to keep this view model alive in the region after navigation away.
        /// </summary>
        public bool KeepAlive => false;
    }
}
