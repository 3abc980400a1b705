using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DigitalMicrophoneManager.Domains.Tables;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Models.ZALNENIX;
using DigitalMicrophoneManager.Resources;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DateTime = System.DateTime;
using DialogMode = DigitalMicrophoneManager.Enums.DialogMode;
using Point = System.Windows.Point;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioChannelSectionControlViewModel : ViewModelBase
    {
        public double FreqMinValue { get; }
        public double FreqMaxValue { get; }

        public string ChannelTitle { get; set; } = string.Empty;

        public ReactiveProperty<string> ChannelName { get; } = new();
        public ReactiveProperty<ChannelColorType> ChannelColor { get; } = new();
        public ReactiveProperty<Brush> ChannelColorBrush { get; }
        public ReactiveProperty<int> AnalogInputModeSelectedIndex { get; } = new();
        public ReactiveProperty<int> AnalogOutputUnitySelectedIndex { get; } = new();


        public ReactiveProperty<int> ChannelColorSelectorSelectedIndex { get; } = new();

        public ReactiveProperty<bool> IsPhantomEnabled { get; } = new();
        public ReactiveProperty<bool> IsLowCutEnabled { get; } = new();
        public ReactiveProperty<bool> IsEQEnabled { get; } = new();
        public ReactiveProperty<bool> IsGainShareEnabled { get; } = new();
        public ReactiveProperty<bool> IsChannelMute { get; } = new();
        public ReactiveProperty<Visibility> GainShareDisableOverlayVisibility { get; }

        public ReactiveProperty<double> GainShareWeightSliderValue { get; } = new();

        public ReactiveProperty<int> GainValue { get; } = new();
        public ReactiveProperty<string> GainLabelText { get; }

        [IntValidation(0, 30, ErrorMessage = "Error")]
        public ReactiveProperty<string> GainText { get; } = new();

        [DoubleValidation(-15, 15, ErrorMessage = "Error")]
        public ReactiveProperty<string> GainShareWeightValueText { get; } = new();

        public ReactiveProperty<double> LevelSliderValue { get; } = new();
        public ReactiveProperty<string> LevelDbLabelText { get; }

        [DoubleValidation(double.NegativeInfinity, 10, ErrorMessage = "Error")]
        public ReactiveProperty<string> LevelDbText { get; } = new();

        public ReactiveProperty<Visibility> DialVisibility { get; } = new();
        public ReactiveProperty<Visibility> AnalogInputModeComboBoxVisibility { get; } = new();
        public ReactiveProperty<Visibility> AnalogOutUnityComboBoxVisibility { get; } = new();
        public ReactiveProperty<Visibility> PhantomButtonVisibility { get; } = new();
        public ReactiveProperty<Visibility> HPFButtonVisibility { get; } = new();
        public ReactiveProperty<Visibility> GainShareSectionVisibility { get; } = new();
        public ReactiveProperty<Visibility> GainEQSectionVisibility { get; }
        public ReactiveProperty<Visibility> VisibilityByDSPMode { get; }


        public ReactiveProperty<bool> IsColorSelectorVisible { get; } = new();

        public ReactiveProperty<Brush> SelectedColorBrush { get; }

        public ReactiveProperty<bool> IsGainShareOverlayEnabled { get; } = new();

        public ReactiveProperty<int> AudioGainLevelMeterValue { get; } = new();

        public ReactiveProperty<int> GainShareLevelMeterValue { get; } = new();

        public ReactiveProperty<Brush> GainShareIndicatorColorBrush { get; }

        public ReactiveProperty<bool> IsChannelCopyMode { get; } = new();

        public ReactiveProperty<bool> IsCopyDestinationButtonChecked { get; } = new();

        public ReactiveProperty<string> CopyFromToLabelText { get; }

        public ReactiveProperty<SeriesCollection> EQSeriesCollection { get; } = new();

        public ReactiveProperty<Visibility> ColorSelectorVisibility { get; } = new();

        public ReactiveProperty<Visibility> SelectionVisibility { get; } = new();

        public ReactiveProperty<Visibility> GainShareOverlayVisibility { get; } = new();

        public ReactiveProperty<Visibility> MuteButtonVisibility { get; } = new();

        public ReactiveProperty<AudioChannelType> ChannelType { get; } = new();

        public ReactiveProperty<Visibility> CopyChannelVisibility { get; } = new();

        public ReactiveProperty<Brush> CopyChannelColorBrush { get; } = new();

        public ReactiveProperty<Visibility> ChannelCopyMenuVisibility { get; } = new();

        public ReactiveProperty<bool> IsChannelCopyMenuEnabled { get; } = new();

        public ReactiveProperty<bool> IsPhantomButtonEnabled { get; } = new();

        public ReactiveCommand SelectSelfCommand { get; }
        public ReactiveCommand OpenColorSelectorCommand { get; }
        public ReactiveCommand ApplyColorAndNameCommand { get; }
        public ReactiveCommand ShowEQCommand { get; }
        public ReactiveCommand ChannelCopyCommand { get; }
        public ReactiveCommand ChannelResetCommand { get; }

        public ReactiveCommand InputGainIncrementCommand { get; }
        public ReactiveCommand InputGainDecrementCommand { get; }
        public ReactiveCommand GainApplyCommand { get; }


        public ReactiveCommand GainShareWeightIncrementCommand { get; }
        public ReactiveCommand GainShareWeightDecrementCommand { get; }
        public ReactiveCommand GainShareWeightApplyCommand { get; }

        public ReactiveCommand LevelDbIncrementCommand { get; }
        public ReactiveCommand LevelDbDecrementCommand { get; }
        public ReactiveCommand LevelDbApplyCommand { get; }

        public ReactiveCommand ChangeMuteCommand { get; }
    }
}
