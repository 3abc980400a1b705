/*
 * Hover highlighting for the toolbar. Three buttons are each paired with a small settings button,
 * and a room settings button stands alone. Entering a main button lays a white overlay on its
 * background and shows the pair's settings icon. Entering the settings button also lays a black
 * overlay on that button. Leaving either button of a pair resets the whole pair to transparent
 * with the icon hidden. Every subscription is collected in one CompositeDisposable, and Dispose
 * releases them all together.
 */
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.ViewModels;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DigitalMicrophoneManager.Views.CustomControls;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace DigitalMicrophoneManager.Views;

public partial class ToolbarControl : UserControl, IDisposable
{
    /// <summary>
    /// Holds every hover subscription made in AddLocalMouseHandling, so one Dispose call detaches
    /// them all.
    /// </summary>
    private CompositeDisposable Disposable { get; } = new();

    public ToolbarControl()
    {
        InitializeComponent();
        // When the DataContext is not the toolbar view model, hover handling is never wired up,
        // and the buttons keep whatever backgrounds the XAML gives them.
        if (DataContext is not ToolbarControlViewModel vm)
        {
            return;
        }

        AddLocalMouseHandling();
        return;
    }

    private void AddLocalMouseHandling()
    {
        // マウスの状態をリセットする
        GridButtonBackground.Background = Brushes.Transparent;
        // The settings buttons start with no overlay.
        GridSettingButton.Background = Brushes.Transparent;
        // Settings icons stay hidden until their pair is hovered, so each pair shows only its main
        // button at rest.
        GridSettingButtonIcon.Visibility = Visibility.Hidden;
        ImageButtonBackground.Background = Brushes.Transparent;
        ImageSettingButton.Background = Brushes.Transparent;
        ImageSettingButtonIcon.Visibility = Visibility.Hidden;
        SpeakerButtonBackground.Background = Brushes.Transparent;
        SpeakerSettingButton.Background = Brushes.Transparent;
        SpeakerSettingButtonIcon.Visibility = Visibility.Hidden;
        RoomSettingButton.Background = Brushes.Transparent;

        // マウスオーバーホバー検知
        var gridEnter = GridButton.MouseEnterObservable();
        // Each button gets separate enter and leave streams, so the main button and its settings
        // button update the same pair independently.
        var gridLeave = GridButton.MouseLeaveObservable();
        var gridSettingEnter = GridSettingButton.MouseEnterObservable();
        var gridSettingLeave = GridSettingButton.MouseLeaveObservable();
        var imageEnter = ImageButton.MouseEnterObservable();
        var imageLeave = ImageButton.MouseLeaveObservable();
        var imageSettingEnter = ImageSettingButton.MouseEnterObservable();
        var imageSettingLeave = ImageSettingButton.MouseLeaveObservable();
        var speakerEnter = SpeakerButton.MouseEnterObservable();
        var speakerLeave = SpeakerButton.MouseLeaveObservable();
        var speakerSettingEnter = SpeakerSettingButton.MouseEnterObservable();
        var speakerSettingLeave = SpeakerSettingButton.MouseLeaveObservable();
        var roomSettingEnter = RoomSettingButton.MouseEnterObservable();
        var roomSettingLeave = RoomSettingButton.MouseLeaveObservable();

        // Both overlay brushes are looked up once during setup. If these application resources are
        // replaced later, the buttons keep the brush objects fetched here.
        Brush overlayWhiteBrush = (Brush)Application.Current.Resources["UiOverlayHoverWhite"];
        Brush overlayBlackBrush = (Brush)Application.Current.Resources["UiOverlayHoverBlack"];
        
        // Entering the main button leaves the settings button's own background alone and only
        // reveals its icon.
        gridEnter.Subscribe(_ =>
        {
            GridButtonBackground.Background = overlayWhiteBrush;
            GridSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        gridLeave.Subscribe(_ =>
        {
            GridButtonBackground.Background = Brushes.Transparent;
            GridSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        // Entering the settings button sets the main button's overlay again as well, so the pair
        // still looks hovered even when the main button's leave event has just cleared it.
        gridSettingEnter.Subscribe(_ =>
        {
            GridButtonBackground.Background = overlayWhiteBrush;
            GridSettingButton.Background = overlayBlackBrush;
            GridSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        // A leave on either button resets every element of the pair, so the pair ends up showing
        // whichever enter or leave event arrived last.
        gridSettingLeave.Subscribe(_ =>
        {
            GridButtonBackground.Background = Brushes.Transparent;
            GridSettingButton.Background = Brushes.Transparent;
            GridSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        imageEnter.Subscribe(_ =>
        {
            ImageButtonBackground.Background = overlayWhiteBrush;
            ImageSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        imageLeave.Subscribe(_ =>
        {
            ImageButtonBackground.Background = Brushes.Transparent;
            ImageSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        imageSettingEnter.Subscribe(_ =>
        {
            ImageButtonBackground.Background = overlayWhiteBrush;
            ImageSettingButton.Background = overlayBlackBrush;
            ImageSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        imageSettingLeave.Subscribe(_ =>
        {
            ImageButtonBackground.Background = Brushes.Transparent;
            ImageSettingButton.Background = Brushes.Transparent;
            ImageSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        speakerEnter.Subscribe(_ =>
        {
            SpeakerButtonBackground.Background = overlayWhiteBrush;
            SpeakerSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        speakerLeave.Subscribe(_ =>
        {
            SpeakerButtonBackground.Background = Brushes.Transparent;
            SpeakerSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        speakerSettingEnter.Subscribe(_ =>
        {
            SpeakerButtonBackground.Background = overlayWhiteBrush;
            SpeakerSettingButton.Background = overlayBlackBrush;
            SpeakerSettingButtonIcon.Visibility = Visibility.Visible;
        }).AddTo(Disposable);
        speakerSettingLeave.Subscribe(_ =>
        {
            SpeakerButtonBackground.Background = Brushes.Transparent;
            SpeakerSettingButton.Background = Brushes.Transparent;
            SpeakerSettingButtonIcon.Visibility = Visibility.Hidden;
        }).AddTo(Disposable);
        // The room settings button has no paired icon, so it only toggles its own overlay.
        roomSettingEnter.Subscribe(_ =>
        {
            RoomSettingButton.Background = overlayWhiteBrush;
        }).AddTo(Disposable);
        roomSettingLeave.Subscribe(_ =>
        {
            RoomSettingButton.Background = Brushes.Transparent;
        }).AddTo(Disposable);
    }

    /// <summary>
    /// Releases all hover subscriptions; until this is called the handlers stay attached to the
    /// buttons.
    /// </summary>
    public void Dispose()
    {
        Disposable.Dispose();
    }
}
