/*
 * Builds the room editing view by mirroring the view model's microphone and speaker collections as
 * child controls on RoomCanvas. It keeps scroll offsets and the room's on-screen rectangle in step
 * with the view model in both directions, and it navigates the device toolbar region whenever the
 * tab state or toolbar height changes. Mouse input is split by the beam-editing flag: while it is
 * on, a left drag draws a temporary rectangle that becomes a beam area on release; otherwise a
 * drag pans the scroll viewer. Every subscription goes into one CompositeDisposable, so Dispose
 * tears all of them down together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DigitalMicrophoneManager.ViewModels;

namespace DigitalMicrophoneManager.Views;

using Enums;
using Extensions;
using Prism.Ioc;
using Prism.Regions;
using Reactive.Bindings.Extensions;

public partial class RoomEditControl : IDisposable
{
    /// <summary>
    /// Kept in the same order as vm.Microphones, because removals look up the control by the
    /// collection's index.
    /// </summary>
    private List<MicrophoneControl> MicrophoneItems { get; } = [];
    private List<SpeakerControl> SpeakerItems { get; } = [];

    /// <summary>
    /// Owns every subscription made in the constructor and in RegisterMouseEvents.
    /// </summary>
    private CompositeDisposable Disposable { get; } = [];

    private readonly string DeviceToolbarRegion = "DeviceToolbarRegion";

    /// <summary>
    /// Setup happens only when the DataContext is already a RoomEditControlViewModel after
    /// InitializeComponent; otherwise the control stays empty with no subscriptions.
    /// </summary>
    public RoomEditControl() {
        InitializeComponent();

        if (DataContext is not RoomEditControlViewModel vm) return;

        // Controls for devices already present are created first, because the collection-changed
        // stream reports only changes made after subscribing.
        foreach (var microphoneControlViewModel in vm.Microphones) {
            var micControl = new MicrophoneControl(microphoneControlViewModel, RoomCanvas, this);
            // Z-index 2 is the neutral level; UpdateDeviceZIndex raises a selected microphone to 3
            // and lowers the others to 1.
            Panel.SetZIndex(micControl, 2);
            RoomCanvas.Children.Add(micControl);
            MicrophoneItems.Add(micControl);
        }

        foreach (var speakerControlViewModel in vm.Speakers) {
            var speakerControl = new SpeakerControl(speakerControlViewModel, RoomCanvas, this);
            Panel.SetZIndex(speakerControl, 2);
            RoomCanvas.Children.Add(speakerControl);
            SpeakerItems.Add(speakerControl);
        }

        // Keeps MicrophoneItems and RoomCanvas in step with vm.Microphones; Replace and Move leave
        // the existing controls as they are.
        vm.Microphones.CollectionChangedAsObservable()
            .Subscribe(args => {
                switch (args.Action) {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add: {
                        foreach (var item in args.NewItems!) {
                            var micControl = new MicrophoneControl(item, RoomCanvas, this);
                            Panel.SetZIndex(micControl, 2);
                            RoomCanvas.Children.Add(micControl);
                            MicrophoneItems.Add(micControl);
                        }

                        break;
                    }
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
                        // The control is found by position, which depends on MicrophoneItems
                        // matching the view-model order; for example, removing the microphone at
                        // index 2 removes MicrophoneItems[2].
                        var micControl = MicrophoneItems[args.OldStartingIndex];
                        RoomCanvas.Children.Remove(micControl);
                        MicrophoneItems.Remove(micControl);
                        micControl.Dispose();
                        break;
                    }
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset: {
                        // The loop only removes from RoomCanvas.Children, so iterating
                        // MicrophoneItems here is allowed; the list is cleared afterwards.
                        foreach (var micControl in MicrophoneItems) {
                            RoomCanvas.Children.Remove(micControl);
                            micControl.Dispose();
                        }

                        MicrophoneItems.Clear();
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            })
            .AddTo(Disposable);

        // Mirrors speakers into SpeakerItems and RoomCanvas the same way as microphones, including
        // the index-based lookup on removal.
        vm.Speakers.CollectionChangedAsObservable()
            .Subscribe(args => {
                switch (args.Action) {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add: {
                        foreach (var item in args.NewItems!) {
                            var speakerControl = new SpeakerControl(item, RoomCanvas, this);
                            Panel.SetZIndex(speakerControl, 2);
                            RoomCanvas.Children.Add(speakerControl);
                            SpeakerItems.Add(speakerControl);
                        }

                        break;
                    }
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
                        var speakerControl = SpeakerItems[args.OldStartingIndex];
                        RoomCanvas.Children.Remove(speakerControl);
                        SpeakerItems.Remove(speakerControl);
                        speakerControl.Dispose();
                        break;
                    }
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset: {
                        foreach (var speakerControl in SpeakerItems) {
                            RoomCanvas.Children.Remove(speakerControl);
                            speakerControl.Dispose();
                        }

                        SpeakerItems.Clear();
                            
                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            })
            .AddTo(Disposable);

        // Subscribing attaches the ScrollChanged handler and disposing detaches it, so the
        // subscription's lifetime controls the event hookup.
        var scrollViewerScrollChangedObservable = Observable.FromEvent<ScrollChangedEventHandler, ScrollChangedEventArgs>(
            handler => (_, e) => handler(e),
            h => BaseScrollViewer.ScrollChanged += h,
            h => BaseScrollViewer.ScrollChanged -= h);

        // View-model offsets drive the scroll viewer, and the ScrollChanged handler below writes
        // offsets back, so the link runs both ways.
        vm.RoomScrollPositionX.Subscribe(x => BaseScrollViewer.ScrollToHorizontalOffset(x))
            .AddTo(Disposable);
        vm.RoomScrollPositionY.Subscribe(y => BaseScrollViewer.ScrollToVerticalOffset(y))
            .AddTo(Disposable);
        scrollViewerScrollChangedObservable
            .Subscribe(e => {
                // The canvas origin is translated into scroll-viewer coordinates after every
                // scroll, so the view model knows where the room sits on screen.
                var position = RoomCanvas.TranslatePoint(new Point(), BaseScrollViewer);
                vm.RoomRectInScrollViewerPixel.Value = new Rect(position, new Size(RoomCanvas.Width, RoomCanvas.Height));
                // An offset is written back only when that axis actually moved, so a vertical-only
                // scroll leaves RoomScrollPositionX untouched.
                if (Math.Abs(e.HorizontalChange) > double.Epsilon) {
                    vm.RoomScrollPositionX.Value = e.HorizontalOffset;
                }

                if (Math.Abs(e.VerticalChange) > double.Epsilon) {
                    vm.RoomScrollPositionY.Value = e.VerticalOffset;
                }
            })
            .AddTo(Disposable);

        Observable.FromEvent<SizeChangedEventHandler, SizeChangedEventArgs>(
                handler => (_, e) => handler(e),
                h => BaseScrollViewer.SizeChanged += h,
                h => BaseScrollViewer.SizeChanged -= h)
            .Subscribe(e => {
                // On resize, the view model receives the scroll viewer's new size as
                // RoomEditControlSize, and the room rectangle is recomputed from the canvas.
                vm.RoomEditControlSize.Value = e.NewSize;
                var position = RoomCanvas.TranslatePoint(new Point(), BaseScrollViewer);
                vm.RoomRectInScrollViewerPixel.Value = new Rect(position, new Size(RoomCanvas.Width, RoomCanvas.Height));
            })
            .AddTo(Disposable);

        // While beam editing is on, the devices on RoomCanvas take no mouse input while an area is
        // being drawn.
        vm.IsBeamEditing.Subscribe(x => { RoomCanvas.IsHitTestVisible = !x; })
            .AddTo(Disposable);

        // Clears any region still registered under this name before this control starts navigating
        // to it.
        var regionManager = ContainerLocator.Container.Resolve<IRegionManager>();
        if (regionManager.Regions.ContainsRegionWithName(DeviceToolbarRegion)) {
            regionManager.Regions.Remove(DeviceToolbarRegion);
        }

        // Beam and Camera each navigate the toolbar region to their own view; Audio requests
        // nothing, so the region keeps whatever it last showed.
        vm.DeviceTabState.Subscribe(x => {
            switch (x) {
                case DeviceTabState.Beam:
                    regionManager.RequestNavigate(DeviceToolbarRegion, "DeviceToolbarControl");
                    break;
                case DeviceTabState.Camera:
                    regionManager.RequestNavigate(DeviceToolbarRegion, "CameraToolbarControl");
                    break;
                case DeviceTabState.Audio:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(x), x, null);
            }
        })
            .AddTo(Disposable);

        // Navigation is requested again for the current tab whenever the toolbar height becomes
        // positive; a height of 0 or less does nothing.
        vm.DeviceToolbarHeight.Subscribe(x => {
            if (x > 0) {
                switch (vm.DeviceTabState.Value) {
                    case DeviceTabState.Beam:
                        regionManager.RequestNavigate(DeviceToolbarRegion, "DeviceToolbarControl");
                        break;
                    case DeviceTabState.Camera:
                        regionManager.RequestNavigate(DeviceToolbarRegion, "CameraToolbarControl");
                        break;
                    case DeviceTabState.Audio:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(x), x, null);
                }
            }
        })
            .AddTo(Disposable);

        // Centering waits for Loaded because ScrollableWidth and ScrollableHeight depend on
        // layout; for example, a ScrollableWidth of 800 gives a horizontal offset of 400.
        Loaded += (_, _) => {
            switch (vm.DeviceTabState.Value) {
                case DeviceTabState.Beam:
                    regionManager.RequestNavigate(DeviceToolbarRegion, "DeviceToolbarControl");
                    break;
                case DeviceTabState.Camera:
                    regionManager.RequestNavigate(DeviceToolbarRegion, "CameraToolbarControl");
                    break;
                case DeviceTabState.Audio:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            BaseScrollViewer.ScrollToHorizontalOffset(BaseScrollViewer.ScrollableWidth / 2);
            BaseScrollViewer.ScrollToVerticalOffset(BaseScrollViewer.ScrollableHeight / 2);
        };

        // Each notification recenters the view on the current BaseSizePixel rather than on the
        // scrollable extent.
        vm.ScrollCenterNotifier.Subscribe(_ => {
            ScrollViewScrollToCenter(vm.BaseSizePixel.Value);
        })
            .AddTo(Disposable);

        RegisterMouseEvents(vm);
    }

    /// <summary>
    /// Each drag handler's ShouldHandle checks vm.IsBeamEditing, one requiring true and the other
    /// false, so only one of them applies at a time.
    /// </summary>
    private void RegisterMouseEvents(RoomEditControlViewModel vm) {
        BaseScrollViewer.MouseLeftButtonDownObservable()
            .Subscribe(_ => {
                // A left click clears the microphone selection unless the background image or the
                // speaker settings are being edited.
                if (vm.IsBackgroundImageEditing.Value || vm.IsSpeakerSettingEditing.Value) return;
                if (vm.DeselectMicrophoneCommand.CanExecute()) {
                    vm.DeselectMicrophoneCommand.Execute();
                }
            })
            .AddTo(Disposable);

        BaseScrollViewer.MouseRightButtonDownObservable()
            .Subscribe(x => {
                vm.CancelBeamAreaCommand.Execute();
            })
            .AddTo(Disposable);

        BaseScrollViewer.HandleDrag(new(BaseScrollViewer, Disposable, RoomCanvas) {
            ShouldHandle = _ => vm.IsBeamEditing.Value,
            MouseDownAction = e => {
                // Pressing the mouse starts a zero-size rectangle at the cursor in RoomCanvas
                // coordinates, styled with the current beam area type.
                TemporaryRect.AreaType = vm.CurrentBeamAreaType.Value;
                TemporaryRect.Visibility = Visibility.Visible;
                var rectOriginPoint = e.GetPosition(RoomCanvas);
                TemporaryRect.Rect = new Rect(rectOriginPoint.X, rectOriginPoint.Y, 0, 0);
            },
            MouseMoveAction = e => {
                // A Rect needs a top-left origin and a non-negative size, so the origin is picked
                // by drag direction; for example, press (100,100) and current (60,140) give vector
                // (-40,40), origin (60,100) and size 40x40.
                Point adjustedOrigin;
                var mouseDownPointFromTarget = e.MouseDownPointFromTarget;
                var currentPointFromTarget = e.CurrentPointFromTarget;
                var movedVector = currentPointFromTarget - mouseDownPointFromTarget;
                var vector = movedVector;
                if (vector.X < 0 && vector.Y < 0) {
                    adjustedOrigin = currentPointFromTarget;
                }
                else if (vector.X >= 0 && vector.Y < 0) {
                    adjustedOrigin = new Point(mouseDownPointFromTarget.X, currentPointFromTarget.Y);
                }
                else if (vector.X < 0 && vector.Y >= 0) {
                    adjustedOrigin = new Point(currentPointFromTarget.X, mouseDownPointFromTarget.Y);
                }
                else if (vector.X >= 0 && vector.Y >= 0) {
                    adjustedOrigin = mouseDownPointFromTarget;
                }
                else {
                    adjustedOrigin = mouseDownPointFromTarget;
                }

                TemporaryRect.Rect = new Rect(adjustedOrigin, new Size(Math.Abs(movedVector.X), Math.Abs(movedVector.Y)));
            },
            MouseUpAction = e => {
                // Releasing hides the preview and passes its final rectangle to AddRectAreaCommand
                // only if the command can execute; otherwise the drawn area is dropped.
                TemporaryRect.Visibility = Visibility.Hidden;
                if (vm.AddRectAreaCommand.CanExecute()) {
                    vm.AddRectAreaCommand.Execute(TemporaryRect.Rect);
                }
            },
        });

        // Outside beam editing, dragging pans the view: the offsets move against e.MovedVector, so
        // the content follows the cursor.
        BaseScrollViewer.HandleDrag(new(BaseScrollViewer, Disposable, RoomCanvas) {
            ShouldHandle = _ => !vm.IsBeamEditing.Value,
            MouseMoveAction = e => {
                BaseScrollViewer.ScrollToHorizontalOffset(BaseScrollViewer.HorizontalOffset - e.MovedVector.X);
                BaseScrollViewer.ScrollToVerticalOffset(BaseScrollViewer.VerticalOffset - e.MovedVector.Y);
            },
        });

        BaseScrollViewer.PreviewMouseWheelObservable()
            .Subscribe(e => {
                // Each wheel step changes the zoom by 10 percentage points in its direction,
                // clamped to 10–600; for example, 595 plus 10 becomes 600.
                var nextScaleFactorPercentage = vm.ZoomScaleFactorPercentage.Value + (e.Delta > 0 ? 10 : -10);
                vm.ZoomScaleFactorPercentage.Value = Math.Clamp(nextScaleFactorPercentage, 10, 600);
                // Marking the preview event handled stops the scroll viewer from also scrolling on
                // the wheel.
                e.Handled = true;
            })
            .AddTo(Disposable);
    }

    /// <summary>
    /// Selecting a microphone moves it to z-index 3. On deselection, every microphone not at 3
    /// drops to 1, and the deselected one (still at 3, so skipped by the loop) returns to 2. It
    /// then sits above unselected microphones but below any that are still selected.
    /// </summary>
    public void UpdateDeviceZIndex(MicrophoneControl updatedDevice, bool isSelected) {
        if (isSelected) {
            Panel.SetZIndex(updatedDevice, 3);
        }
        else {
            foreach (var micControl in MicrophoneItems) {
                if (Panel.GetZIndex(micControl) != 3) {
                    Panel.SetZIndex(micControl, 1);
                }
            }
            Panel.SetZIndex(updatedDevice, 2);
        }
    }

    /// <summary>
    /// Centers the viewport on the middle of baseSizePixel; for example, a width of 2000 and an
    /// ActualWidth of 800 give a horizontal offset of 1000 - 400 = 600.
    /// </summary>
    public void ScrollViewScrollToCenter(Size baseSizePixel) {
        BaseScrollViewer.ScrollToHorizontalOffset(baseSizePixel.Width / 2 - BaseScrollViewer.ActualWidth / 2);
        BaseScrollViewer.ScrollToVerticalOffset(baseSizePixel.Height / 2 - BaseScrollViewer.ActualHeight / 2);
    }

    /// <summary>
    /// Ends every subscription, which also detaches the wrapped ScrollChanged and SizeChanged
    /// handlers.
    /// </summary>
    public void Dispose() {
        Disposable.Dispose();
    }
}
