/*
 * Builds the ten channel-strip view models for the audio editor's main area from the selected
 * device's current preset. When another device is selected while the Audio tab is shown, it
 * rebuilds them in place. Input strips get their own input-settings object and a null output
 * argument, while Auto Mix and Analog Output get null input and the preset's output settings. A
 * subscription to the editor's selected channel index keeps at most one strip's selection marker
 * visible. Both subscriptions are added to Disposable.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Prism.Regions;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using DigitalMicrophoneManager.Models;
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.ViewModels
{
    public class AudioMainAreaControlViewModel : ViewModelBase, IRegionMemberLifetime
    {
        /// <summary>
        /// This empty collection is replaced in the constructor, so after construction Channels
        /// holds ten strips.
        /// </summary>
        public ReactiveCollection<AudioChannelSectionControlViewModel> Channels { get; private set; } = new ReactiveCollection<AudioChannelSectionControlViewModel>();
        public AudioMainAreaControlViewModel(EditorStateModel editorState, AudioEditorStateModel audioEditorState)
        {
            // These reads assume a device, a preset and audio settings are already present.
            var currentDevData = editorState.CurrentSelectedDevice.Value;
            var audio_in = currentDevData.CurrentPresetData.Value.AudioInputSettings.Value;
            var audio_out = currentDevData.CurrentPresetData.Value.AudioOutputSettings.Value;

            // Each strip's position in the collection equals the channel index passed as its
            // second argument (0 to 9). The selection subscription below relies on this when it
            // compares the selected index with i.
            Channels = new ReactiveCollection<AudioChannelSectionControlViewModel>
            { 
                new AudioChannelSectionControlViewModel(AudioChannelType.Dynamic, 0, currentDevData, audio_in.DynamicChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Coverage" },
                new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 1, currentDevData, audio_in.SeparateChannel1Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 1" },
                new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 2, currentDevData, audio_in.SeparateChannel2Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 2" },
                new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 3, currentDevData, audio_in.SeparateChannel3Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 3" },
                new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 4, currentDevData, audio_in.SeparateChannel4Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 4" },
                new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 5, currentDevData, audio_in.SeparateChannel5Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 5" },
                new AudioChannelSectionControlViewModel(AudioChannelType.AnalogIn, 6, currentDevData, audio_in.AnalogChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Analog Input" },
                new AudioChannelSectionControlViewModel(AudioChannelType.AutoMix, 7, currentDevData, null, audio_out, audioEditorState) { ChannelTitle = "Auto Mix" },
                new AudioChannelSectionControlViewModel(AudioChannelType.AnalogOut, 8, currentDevData, null, audio_out, audioEditorState) { ChannelTitle = "Analog Output" },
                new AudioChannelSectionControlViewModel(AudioChannelType.VoiceLift, 9, currentDevData, audio_in.VoiceliftChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Voice Lift" },
            };
            // Skip(1) drops the first notification, so only later device selections rebuild the
            // strips built above.
            editorState.CurrentSelectedDevice.Skip(1).Subscribe(d =>
            {
                // A null device leaves the existing strips as they are.
                if (d == null) return;

                // Rebuilding happens only while the Audio tab is active. A device change made on
                // another tab leaves the strips built from the earlier device.
                if (editorState.DeviceTabState.Value != DeviceTabState.Audio) return;

                var audio_in = d.CurrentPresetData.Value.AudioInputSettings.Value;
                var audio_out = d.CurrentPresetData.Value.AudioOutputSettings.Value;
                // Slots are replaced one by one through the indexer instead of clearing the
                // collection. This keeps the count at ten and raises a replace notification per
                // slot for the bound view.
                Channels[0] = new AudioChannelSectionControlViewModel(AudioChannelType.Dynamic, 0, d, audio_in.DynamicChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Coverage" };
                Channels[1] = new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 1, d, audio_in.SeparateChannel1Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 1" };
                Channels[2] = new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 2, d, audio_in.SeparateChannel2Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 2" };
                Channels[3] = new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 3, d, audio_in.SeparateChannel3Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 3" };
                Channels[4] = new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 4, d, audio_in.SeparateChannel4Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 4" };
                Channels[5] = new AudioChannelSectionControlViewModel(AudioChannelType.Separate, 5, d, audio_in.SeparateChannel5Setting.Value, null, audioEditorState) { ChannelTitle = "Priority 5" };
                Channels[6] = new AudioChannelSectionControlViewModel(AudioChannelType.AnalogIn, 6, d, audio_in.AnalogChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Analog Input" };
                Channels[7] = new AudioChannelSectionControlViewModel(AudioChannelType.AutoMix, 7, d, null, audio_out, audioEditorState) { ChannelTitle = "Auto Mix" };
                Channels[8] = new AudioChannelSectionControlViewModel(AudioChannelType.AnalogOut, 8, d, null, audio_out, audioEditorState) { ChannelTitle = "Analog Output" };
                Channels[9] = new AudioChannelSectionControlViewModel(AudioChannelType.VoiceLift, 9, d, audio_in.VoiceliftChannelSetting.Value, null, audioEditorState) { ChannelTitle = "Voice Lift" };
                // Runs only after all ten slots hold strips for the new device.
                audioEditorState.ChangeEditModeToNeutral();
            }).AddTo(Disposable);

            // For each selected index, the strip at that position gets Visible and all others get
            // Hidden. For example, index 3 shows only "Priority 3", and an index outside 0 to 9
            // hides every marker. Hidden, unlike Collapsed, keeps each marker's layout space.
            audioEditorState.SelectingChIndex.Subscribe(index =>
            {
                foreach (int i in Enumerable.Range(0, Channels.Count))
                {
                    Channels[i].SelectionVisibility.Value = (index == i) ? Visibility.Visible : Visibility.Hidden;
                }
            }).AddTo(Disposable);
        }
        /// <summary>
        /// With KeepAlive false, Prism removes this view from its region when another view is
        /// navigated in, so the instance is not reused.
        /// </summary>
        public bool KeepAlive { get; } = false;
    }
}
