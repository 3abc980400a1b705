/*
 * Keeps one device's zone layout: four lists of areas (dynamic, separate channel, exclusion and
 * camera) and a preset name, and marks the model dirty whenever any of them changes. Each Add
 * method checks the new rectangle against the coverage circle, against overlap (separate channel
 * and camera only) and against a count cap. It then builds the area, selects it, starts its
 * synchronization, sends its data in the background, sets both dirty flags and takes an undo
 * snapshot. UpdatePolarBuffer turns every area into metre coordinates and lets
 * CartesianToPolar.Convert fill PolarBuffer, which SendPolarData hands to the parent device.
 * CopyTo and SetupChildren round-trip the lists through JSON and relink each area to this model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using DigitalMicrophoneManager.Domains;
using static DigitalMicrophoneManager.Domains.CartesianToPolar;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Point = System.Windows.Point;

namespace DigitalMicrophoneManager.Models
{
    public class ZALNENIXBeamSettingsModel : DmmModel
    {
        /// <summary>
        /// Cap for each of the dynamic, separate-channel and exclusion lists on its own; the camera
        /// list uses the lower cap below.
        /// </summary>
        public const int BeamAreaListMax = 16;
        public const int CameraAreaListMax = 15;

        [JsonProperty] public string Identifier { get; } = "BeamPreset"; // Used by Deserializer
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXBeamAreaModel>))]
        public ReactiveCollection<ZALNENIXBeamAreaModel> DynamicAreaList = new ReactiveCollection<ZALNENIXBeamAreaModel>();
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXBeamAreaModel>))]
        public ReactiveCollection<ZALNENIXBeamAreaModel> SeparateChannelList = new ReactiveCollection<ZALNENIXBeamAreaModel>();
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXBeamAreaModel>))]
        public ReactiveCollection<ZALNENIXBeamAreaModel> ExclusionAreaList = new ReactiveCollection<ZALNENIXBeamAreaModel>();
        [JsonConverter(typeof(ReactiveCollectionConverter<ZALNENIXBeamAreaModel>))]
        public ReactiveCollection<ZALNENIXBeamAreaModel> CameraAreaList = new ReactiveCollection<ZALNENIXBeamAreaModel>();
        [JsonConverter(typeof(ReactivePropertyConverter<string>))]
        public ReactivePropertySlim<string> BeamPresetName = new ReactivePropertySlim<string>("Zone Layout Preset (None)");

        /// <summary>
        /// Not saved to JSON; UpdatePolarBuffer refills it in place through a ref argument each
        /// time the polar data is rebuilt.
        /// </summary>
        [JsonIgnore] public AngleStateBuffer PolarBuffer = new AngleStateBuffer();

        public ZALNENIXBeamSettingsModel()
        {
            // List changes only set the general dirty flag; the Add and Remove methods set the
            // preset dirty flag themselves.
            DynamicAreaList.CollectionChangedAsObservable().Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            SeparateChannelList.CollectionChangedAsObservable().Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            ExclusionAreaList.CollectionChangedAsObservable().Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            CameraAreaList.CollectionChangedAsObservable().Subscribe(_ => { UpdateDirtyFlag(true); }).AddTo(Disposable);
            BeamPresetName.Subscribe(_ => { UpdateDirtyFlag(true); UpdatePresetDirtyFlag(true); }).AddTo(Disposable);
        }

        /// <summary>
        /// The coverage check runs before the count check, so an out-of-coverage rectangle shows
        /// the coverage error even when the list is full. Failures show a dialog and return without
        /// throwing.
        /// </summary>
        public void AddDynamicArea(Rect rectPixel)
        {
            if (!IsInSoundCollectionArea(rectPixel))
            {
                DmmMessageDialog.Show(DmmDialogMessage.DynamicBeamMoveOutOfCoverZoneError);
                return;
            }
            if (DynamicAreaList.Count >= BeamAreaListMax)
            {
                DmmMessageDialog.Show(DmmDialogMessage.CannotAddBeamZoneError);
                return;
            }

            // Clears the current selection first so that SelectArea below leaves the new area as
            // the only one selected.
            DeselectAllArea();

            var newArea = new ZALNENIXBeamAreaModel
            {
                BeamAreaPixel = { Value = rectPixel },
                AreaType = { Value = AreaType.DynamicArea },
                ViewLevel = { Value = GetCurrentViewLevel() },
                Key = { Value = IssueNewKey(DynamicAreaList) },
                Parent = this
            };
            // Runs after the initializer, so the area already has its Parent, key and view level
            // when PostConstructor executes.
            newArea.PostConstructor();
            DynamicAreaList.Add(newArea);
            SelectArea(newArea);
            newArea.StartWebSocketSynchronization(); // Starts from setting changed action.
            // Fire-and-forget: the method goes on before the send finishes, and the caller never
            // sees an exception from SendCurrentData.
            Task.Run(async () => await newArea.SendCurrentData());

            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
            // The snapshot is taken last so that it already holds the new area and the updated
            // flags.
            UndoManager.Instance?.TakeSnapshot();
        }

        public void AddSeparateChArea(Rect rectPixel)
        {
            if (!IsInSoundCollectionArea(rectPixel))
            {
                DmmMessageDialog.Show(DmmDialogMessage.SeparateChannelMoveOutOfCoverZoneError);
                return;
            }

            // Calculate without thickness (250 is drawing thickness of the end point) for check overlapping.
            LengthRect newRect = LengthRect.FromPixel(rectPixel.X, rectPixel.Y, rectPixel.Width, rectPixel.Height).PixelOffset(-250, -250);
            // Null excludes nothing, so the rectangle is compared with every existing
            // separate-channel area at the current view level.
            if (!IsSeparateChannelBeamAreaValid(newRect, GetCurrentViewLevel().Mm, null))
            {
                DmmMessageDialog.Show(DmmDialogMessage.SeparateChannelOverlapError);
                return;
            }
            // The overlap check comes before the count check, so on a full list an overlapping
            // rectangle reports the overlap error.
            if (SeparateChannelList.Count >= BeamAreaListMax)
            {
                DmmMessageDialog.Show(DmmDialogMessage.CannotAddBeamZoneError);
                return;
            }

            DeselectAllArea();

            var newArea = new ZALNENIXBeamAreaModel
            {
                BeamAreaPixel = { Value = rectPixel },
                AreaType = { Value = AreaType.SeparateChannel },
                ChannelNumber = { Value = CalcNextChannelNumber() },
                ViewLevel = { Value = GetCurrentViewLevel() },
                Key = { Value = IssueNewKey(SeparateChannelList) },
                Parent = this
            };
            newArea.PostConstructor();
            SeparateChannelList.Add(newArea);
            SelectArea(newArea);
            newArea.StartWebSocketSynchronization(); // Starts from setting changed action.
            Task.Run(async () => await newArea.SendCurrentData());

            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
            UndoManager.Instance?.TakeSnapshot();
        }

        public void AddExclusionArea(Rect rectPixel)
        {
            if (!IsInSoundCollectionArea(rectPixel))
            {
                DmmMessageDialog.Show(DmmDialogMessage.TryToMakeZoneOutOfCoverZoneError);
                return;
            }
            if (ExclusionAreaList.Count >= BeamAreaListMax)
            {
                DmmMessageDialog.Show(DmmDialogMessage.CannotAddBeamZoneError);
                return;
            }

            DeselectAllArea();

            var newArea = new ZALNENIXBeamAreaModel
            {
                BeamAreaPixel = { Value = rectPixel},
                AreaType = { Value = AreaType.ExclusionArea },
                ViewLevel = { Value = GetCurrentViewLevel() },
                Key = { Value = IssueNewKey(ExclusionAreaList) },
                Parent = this
            };
            newArea.PostConstructor();
            ExclusionAreaList.Add(newArea);
            SelectArea(newArea);
            newArea.StartWebSocketSynchronization(); // Starts from setting changed action.
            Task.Run(async () => await newArea.SendCurrentData());

            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
            UndoManager.Instance?.TakeSnapshot();
        }

        public void AddCameraArea(Rect rectPixel)
        {
            if (!IsInSoundCollectionArea(rectPixel))
            {
                DmmMessageDialog.Show(DmmDialogMessage.TryToMakeZoneOutOfCoverZoneError);
                return;
            }

            // Calculate without thickness (250 is drawing thickness of the end point) for check overlapping.
            LengthRect newRect = LengthRect.FromPixel(rectPixel.X, rectPixel.Y, rectPixel.Width, rectPixel.Height).PixelOffset(-250, -250);
            if (!IsCameraAreaValid(newRect, GetCurrentViewLevel().Mm, null))
            {
                DmmMessageDialog.Show(DmmDialogMessage.CameraZoneOverlapError);
                return;
            }
            if (CameraAreaList.Count >= CameraAreaListMax)
            {
                DmmMessageDialog.Show(DmmDialogMessage.CannotAddBeamZoneError);
                return;
            }

            DeselectAllArea();

            // The selection has already been cleared here, so without a parent device the method
            // returns with nothing selected and no dialog.
            var device = GetParent<ZALNENIXDeviceDataModel>();
            if (device == null) return;

            var newArea = new ZALNENIXBeamAreaModel
            {
                BeamAreaPixel = { Value = rectPixel },
                AreaType = { Value = AreaType.CameraArea },
                CameraAreaGroupNumber = { Value = CalcNextCameraGroupNumber() },
                CameraGroupPresetList = device.CurrentPresetData.Value.CameraGroupPresetList, // For binding.
                ViewLevel = { Value = GetCurrentViewLevel() },
                Key = { Value = IssueNewKey(CameraAreaList) },
                Parent = this
            };
            newArea.PostConstructor();
            CameraAreaList.Add(newArea);
            SelectArea(newArea);
            newArea.StartWebSocketSynchronization(); // Starts from setting changed action.
            Task.Run(async () => await newArea.SendCurrentData());

            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
            UndoManager.Instance?.TakeSnapshot();
        }

        /// <summary>
        /// Acts on the editor's currently selected area rather than on a parameter, and removes it
        /// from the list that matches its AreaType; any other type throws.
        /// </summary>
        public async Task RemoveSelectingArea()
        {
            var editorState = EditorStateModel.Instance;
            var area = editorState?.CurrentSelectedBeamArea.Value;
            if (area == null) return;

            switch (area.AreaType.Value)
            {
                case AreaType.SeparateChannel:
                    SeparateChannelList.Remove(area);
                    break;
                case AreaType.DynamicArea:
                    DynamicAreaList.Remove(area);
                    break;
                case AreaType.ExclusionArea:
                    ExclusionAreaList.Remove(area);
                    break;
                case AreaType.CameraArea:
                    CameraAreaList.Remove(area);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Both sends are awaited before Dispose, so the area is still usable while its delete
            // and polar data go out.
            await area.SendDeleteAreaData();
            await area.SendPolarData();
            area.Dispose();
            DeselectAllArea();

            UpdateDirtyFlag(true);
            UpdatePresetDirtyFlag(true);
            UndoManager.Instance?.TakeSnapshot();
        }

        #region Select/Deselect Area

        private void SelectArea(ZALNENIXBeamAreaModel area)
        {
            var editorState = EditorStateModel.Instance;
            // Passes the current device unchanged, so only the selected area changes.
            editorState?.UpdateDeviceSelection(editorState.CurrentSelectedDevice.Value, area); // updated to true via UpdateDeviceSelection.
        }

        private void DeselectAllArea()
        {
            var editorState = EditorStateModel.Instance;
            editorState?.UpdateDeviceSelection(editorState.CurrentSelectedDevice.Value, null); // updated to true via UpdateDeviceSelection.
        }

        #endregion Select/Deselect Area

        // Returns value set from EditorViewModel.SetupCommand
        private Length GetCurrentViewLevel()
        {
            // Falls back to a zero length when no editor state exists, so new areas then get view
            // level 0.
            return EditorStateModel.Instance?.CurrentViewLevel.Value ?? Length.Zero();
        }

        /// <summary>
        /// Gives one above the highest channel number and does not fill gaps: channels {1, 3} give
        /// 4, and an empty list gives ChannelNumberMin. Once the highest equals ChannelNumberMax,
        /// that same number is returned, so the new area shares it.
        /// </summary>
        private int CalcNextChannelNumber()
        {
            int maxChannelNumber = SeparateChannelList.Count == 0 ? ZALNENIXBeamAreaModel.ChannelNumberMin - 1 : SeparateChannelList.Max(x => x.ChannelNumber.Value);
            if (maxChannelNumber == ZALNENIXBeamAreaModel.ChannelNumberMax)
            {
                // No adding item when already (ChannelNumberMax)ch item exist.
                return maxChannelNumber;
            }
            return maxChannelNumber + 1;
        }

        /// <summary>
        /// Same rule as CalcNextChannelNumber: groups {2, 5} give 6, an empty list gives
        /// CameraGroupNumberMin, and at CameraGroupNumberMax the maximum is returned again.
        /// </summary>
        private int CalcNextCameraGroupNumber()
        {
            int maxCameraNumber = CameraAreaList.Count == 0 ? ZALNENIXBeamAreaModel.CameraGroupNumberMin - 1 : CameraAreaList.Max(x => x.CameraAreaGroupNumber.Value);
            if (maxCameraNumber == ZALNENIXBeamAreaModel.CameraGroupNumberMax)
            {
                // No adding item when already (CameraGroupNumberMax)ch item exist.
                return maxCameraNumber;
            }
            return maxCameraNumber + 1;
        }

        #region Check overlapped

        /// <summary>
        /// An area's rectangle in millimetres with its four corners placed at depth height, which
        /// is the distance below the device. The overlap test reads only corners 0 and 2.
        /// </summary>
        private class SquarePyramid
        {
            public Rect RectMm;
            public readonly Vector3D[] BottomSquare = new Vector3D[4];
            public SquarePyramid(LengthRect rect, double height)
            {
                RectMm = rect.MmRect;
                BottomSquare[0] = new Vector3D(RectMm.X, RectMm.Y, height);
                BottomSquare[1] = new Vector3D(RectMm.X + RectMm.Width, RectMm.Y, height);
                BottomSquare[2] = new Vector3D(RectMm.X + RectMm.Width, RectMm.Y + RectMm.Height, height);
                BottomSquare[3] = new Vector3D(RectMm.X, RectMm.Y + RectMm.Height, height);
            }
        }

        /// <summary>
        /// Treats the device as the origin and each area as a plane at its depth, then projects the
        /// deeper rectangle along rays from the origin onto the nearer plane. For example, with
        /// device height 3000, new level 0 (Z 3000) and existing level 1500 (Z 1500), the swap
        /// makes e the new area. Its corner (2000, 1000) scales by 0.5 to (1000, 500), and that
        /// projection is tested against the existing rectangle. WPF IntersectsWith counts
        /// rectangles that only touch at an edge as overlapping.
        /// </summary>
        public bool IsBeamAreaOverlapped(LengthRect newAreaRect, double newAreaViewLevel, LengthRect existingAreaRect, double existingAreaViewLevel)
        {
            double deviceHeight = GetParent<ZALNENIXDeviceDataModel>().GetDeviceHeight();

            var newArea = new SquarePyramid(newAreaRect, deviceHeight - newAreaViewLevel);
            var e = new SquarePyramid(existingAreaRect, deviceHeight - existingAreaViewLevel);

            // After this step e.BottomSquare[0].Z is never smaller than newArea's, so the scale
            // factors below are at most 1.
            if (newArea.BottomSquare[0].Z > e.BottomSquare[0].Z)
            {
                // For reducing calculation, change pointer when existing area is above new area.
                (e, newArea) = (newArea, e);
            }

            // Calculate line from existing area top left position to new area top left position.
            Vector3D topLeftPoint = e.BottomSquare[0] * (newArea.BottomSquare[0].Z / e.BottomSquare[0].Z); // expand vector.
            // Calculate line from existing area bottom right position to new area bottom right position.
            Vector3D bottomRightPoint = e.BottomSquare[2] * (newArea.BottomSquare[2].Z / e.BottomSquare[2].Z); // expand vector.

            // Rect(Point point1, Point point2) constructor sets Left & Top from smaller x & y point, and sets Right & Bottom from bigger x & y point.
            Rect projectionRectOfHigherBeam = new Rect(new Point(topLeftPoint.X, topLeftPoint.Y), new Point(bottomRightPoint.X, bottomRightPoint.Y));
            return newArea.RectMm.IntersectsWith(projectionRectOfHigherBeam);
        }

        /// <summary>
        /// areaModelToExclude stops an area from being compared with itself when it is checked
        /// again, and null compares against all. An empty list returns true.
        /// </summary>
        public bool IsSeparateChannelBeamAreaValid(LengthRect newArea, double newAreaViewLevel, ZALNENIXBeamAreaModel areaModelToExclude)
        {
            return SeparateChannelList.Where(r => areaModelToExclude == null || r != areaModelToExclude).All(r => !IsBeamAreaOverlapped(newArea, newAreaViewLevel, r.BeamArea.Value, r.ViewLevel.Value.Mm));
        }

        public bool IsCameraAreaValid(LengthRect newArea, double newAreaViewLevel, ZALNENIXBeamAreaModel areaModelToExclude)
        {
            return CameraAreaList.Where(r => areaModelToExclude == null || r != areaModelToExclude).All(r => !IsBeamAreaOverlapped(newArea, newAreaViewLevel, r.BeamArea.Value, r.ViewLevel.Value.Mm));
        }

        #endregion Check overlapped

        #region Sound Collection Area

        /// <summary>
        /// Returns the coverage radius at the current view level as a fraction of 5000 mm. If the
        /// vertical gap is under sin(angle)·5000, the radius is gap/tan(angle); otherwise it is
        /// sqrt(1 − (gap/5000)²). For example, at angle 30 with gap 2000, 2000 &lt; 2500 gives d =
        /// 4000 and cos30·4000/5000 ≈ 0.693. With gap 3000, sqrt(1 − 0.36) = 0.8.
        /// </summary>
        private double CalcViewLevelDependentScale(int angleDegree, Length deviceHeight)
        {
            if (GetParent<ZALNENIXDeviceDataModel>() == null)
                return 0;

            double deviceHeightMm = deviceHeight.Mm;
            double viewLevelMm = EditorStateModel.Instance?.CurrentViewLevel.Value.Mm ?? 0;

            double displayGap = deviceHeightMm - viewLevelMm;
            // A view level at or above the device gives a scale of 0, which makes the coverage
            // radius 0.
            if (displayGap <= 0)
            {
                return 0;
            }
            // The angle in radians, despite the name.
            double clampedAngle = angleDegree * Math.PI / 180; // convert degree to radian
            if (displayGap < Math.Sin(clampedAngle) * 5000)
            {
                double d = displayGap / Math.Sin(clampedAngle);
                return Math.Cos(clampedAngle) * d / 5000;
            }
            return Math.Sqrt(1 - Math.Pow(displayGap / 5000, 2));
        }

        private double CalcSoundCollectionDiameterPixel(int angleDegree, Length deviceHeight)
        {
            // Diameter: 5.00m
            return 500 * CalcViewLevelDependentScale(angleDegree, deviceHeight);
        }

        /// <summary>
        /// Check whether rectPixel (unit: pixel) is in sound collection area.
        /// </summary>
        /// <param name="rectPixel"></param>
        /// <param name="angleDegree">Angle of the sound collection area in degrees.</param>
        /// <param name="deviceHeight"></param>
        /// <returns></returns>
        public bool IsInSoundCollectionArea(Rect rectPixel, int angleDegree, Length deviceHeight)
        {
            var soundCollectionCenter = new Point(250, 250); // 500px / 2
            double radius = CalcSoundCollectionDiameterPixel(angleDegree, deviceHeight) / 2;
            // Any vertex is in range
            var vertexes = new List<Point> { rectPixel.TopLeft, rectPixel.BottomLeft, rectPixel.TopRight, rectPixel.BottomRight };
            // For example, with radius 173 the rectangle (300, 200, 50, 50) passes here, because
            // corner (300, 200) is about 70.7 px from the centre.
            if (vertexes.Any(x => (soundCollectionCenter - x).Length < radius))
            {
                return true;
            }

            if (rectPixel.Contains(soundCollectionCenter))
            {
                return true;
            }

            var leftRect = new Rect(rectPixel.Left - radius, rectPixel.Top, radius, rectPixel.Height);
            if (leftRect.Contains(soundCollectionCenter))
            {
                return true;
            }

            // Despite its name, this is the strip above the rectangle's top side.
            var topLeftRect = new Rect(rectPixel.Left, rectPixel.Top - radius, rectPixel.Width, radius);
            if (topLeftRect.Contains(soundCollectionCenter))
            {
                return true;
            }

            var rightRect = new Rect(rectPixel.Right, rectPixel.Top, radius, rectPixel.Height);
            if (rightRect.Contains(soundCollectionCenter))
            {
                return true;
            }

            var bottomRect = new Rect(rectPixel.Left, rectPixel.Bottom, rectPixel.Width, radius);
            if (bottomRect.Contains(soundCollectionCenter))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads height and angle from the parent device. With no parent it returns false, so the
        /// Add methods then show their coverage error.
        /// </summary>
        public bool IsInSoundCollectionArea(Rect rectPixel)
        {
            var device = GetParent<ZALNENIXDeviceDataModel>();
            if(device == null) return false;

            Length deviceHeight = device.DeviceSetupData.Value.InstallationHeight.Value;
            int angleDegree = device.CurrentPresetData.Value.AngleOfSoundCollectionArea.Value;
            return IsInSoundCollectionArea(rectPixel, angleDegree, deviceHeight);
        }

        /// <summary>
        /// True only if every area in all four lists still meets the coverage circle for the given
        /// angle and height; all lists empty gives true.
        /// </summary>
        public bool IsInSoundCollectionArea(int angleDegree, Length deviceHeight)
        {
            return DynamicAreaList.Concat(SeparateChannelList).Concat(ExclusionAreaList).Concat(CameraAreaList).All(area => IsInSoundCollectionArea(area.BeamAreaPixel.Value, angleDegree, deviceHeight));
        }

        #endregion Sound Collection Area

        public async Task SendPolarData()
        {
            var parent = GetParent<ZALNENIXDeviceDataModel>();
            if (parent == null) return;

            // The buffer is rebuilt before sending so the device always gets polar data for the
            // current lists.
            UpdatePolarBuffer();
            await parent.SendPolarData(PolarBuffer);
        }

        /// <summary>
        /// Camera areas go into a separate list from the other three types because they carry a
        /// group number instead of type flags.
        /// </summary>
        public void UpdatePolarBuffer()
        {
            var parent = GetParent<ZALNENIXDeviceDataModel>();
            if (parent == null) return;

            double deviceHeight = parent.GetDeviceHeight();

            List<BeamArea> beamArea = DynamicAreaList.Concat(SeparateChannelList).Concat(ExclusionAreaList).Select(x =>
            {
                // Convert millimetre to metre
                (double x1, double y2, double x2, double y1) = CalcLTRB(x.BeamArea.Value);

                // Overlap is allowed only for a separate-channel area whose channel the parent
                // device reports as including the dynamic channel.
                bool isOverLappingAllowedSeparateChannelArea = x.AreaType.Value == AreaType.SeparateChannel && parent.GetIncludeDynamicChannel(x.ChannelNumber.Value);
                return new BeamArea
                {
                    StateTypeDynamic = x.AreaType.Value == AreaType.DynamicArea ? 1 : 0,
                    StateTypeSeparate = x.AreaType.Value == AreaType.SeparateChannel ? x.ChannelNumber.Value - 1 : 0,
                    StateTypeExclusion = x.AreaType.Value == AreaType.ExclusionArea ? 1 : 0,
                    StateHeight = (deviceHeight - x.ViewLevel.Value.Mm) / 1000,
                    IsAllowOverlapArea = isOverLappingAllowedSeparateChannelArea ? 1 : 0,
                    X1 = x1,
                    Y1 = y1,
                    X2 = x2,
                    Y2 = y2
                };
            }).ToList();

            List<CameraArea> cameraArea = CameraAreaList.Select(x =>
            {
                // Convert millimetre to metre
                (double x1, double y2, double x2, double y1) = CalcLTRB(x.BeamArea.Value);

                return new CameraArea
                {
                    CameraChannel = x.CameraAreaGroupNumber.Value,
                    StateHeight = (deviceHeight - x.ViewLevel.Value.Mm) / 1000,
                    X1 = x1,
                    Y1 = y1,
                    X2 = x2,
                    Y2 = y2
                };
            }).ToList();

            var microphoneAngleInDegree = GetParent<ZALNENIXDeviceDataModel>().GetDeviceHorizontalAngle();
            int angleValue = GetParent<ZALNENIXDeviceDataModel>().GetAngleOfSoundCollectionArea();
            // PolarBuffer is passed by ref, so Convert fills the buffer this model keeps.
            CartesianToPolar.Convert(beamArea, cameraArea, microphoneAngleInDegree, angleValue, ref PolarBuffer);
        }

        /// <summary>
        /// From a millimetre rectangle, calculate left, top, right and bottom in metres with the Y axis flipped.
        /// </summary>
        /// <returns></returns>
        internal static (double, double, double, double) CalcLTRB(LengthRect beamAreaRect)
        {
            // For example, X 1000, Y 500, W 2000, H 1000 mm gives x1 = 1, y2 = −0.5, x2 = 3 and y1
            // = −1.5, so y2 is the top and y1 the bottom.
            double x1 = beamAreaRect.X.Mm / 1000;
            double y2 = -beamAreaRect.Y.Mm / 1000;
            double x2 = x1 + beamAreaRect.Width.Mm / 1000;
            double y1 = y2 - beamAreaRect.Height.Mm / 1000;
            return (x1, y2, x2, y1);
        }

        #region Serializer

        /// <summary>
        /// Returns the smallest positive key not yet used in the given list. Keys {1, 2, 4} make
        /// the set {0, 1, 2, 4}; 2 and 4 have no successor, giving candidates 3 and 5, so the
        /// result is 3. An empty list gives 1. Keys are unique only within one list.
        /// </summary>
        public int IssueNewKey(ReactiveCollection<ZALNENIXBeamAreaModel> beamAreas)
        {
            int[] existingKeys = new[] { 0 }.Concat(beamAreas.Select(x => x.Key.Value)).ToArray(); // 0 means uninitialized.
            return existingKeys.Where(x => !existingKeys.Contains(x + 1)).Select(x => x + 1).Min();
        }

        /// <summary>
        /// Copy RP from this to destination.
        /// </summary>
        /// <param name="destination"></param>
        public void CopyTo(ZALNENIXBeamSettingsModel destination)
        {
            // Serializes with the custom converter settings and populates the existing
            // destination, so the destination object keeps its identity. PolarBuffer is JsonIgnore
            // and is not copied.
            string sereializedThis = JsonConvert.SerializeObject(this, CustomConvertSetting.Setting);
            JsonConvert.PopulateObject(sereializedThis, destination, CustomConvertSetting.Setting);
        }

        /// <summary>
        /// Walks all four lists and, for each area, sets Parent, sets up its children and then
        /// starts synchronization. Parent is set before the other two calls. Unlike the Add
        /// methods, it neither calls PostConstructor nor sends data.
        /// </summary>
        public override void SetupChildren()
        {
            var allArea = DynamicAreaList.Concat(SeparateChannelList).Concat(ExclusionAreaList).Concat(CameraAreaList);

            foreach (var beamArea in allArea)
            {
                beamArea.Parent = this;
                beamArea.SetupChildren();
                beamArea.StartWebSocketSynchronization();
            }
        }

        #endregion Serializer
    }
}
