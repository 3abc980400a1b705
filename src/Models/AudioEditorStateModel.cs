/*
 * Holds the audio editor's shared UI state as reactive properties, plus a separate set of default
 * equalizer band values. AudioEditorStateModel starts in neutral mode with no copy destinations
 * chosen. It resets its edit mode whenever the device tab state of EditorStateModel pushes a
 * value, and it clears every copy destination flag when channel copy mode turns on.
 * ChangeEditModeToNeutral is the one reset path, used by the tab subscription and open to callers.
 * AudioTempSingleton only supplies initial band parameters and wires no behaviour.
 */
using DigitalMicrophoneManager.Enums;
using Prism.Ioc;
using Reactive.Bindings;
using System;


namespace DigitalMicrophoneManager.Models
{
    public class AudioEditorStateModel
    {
        public ReactivePropertySlim<AudioEditMode> EditMode { get; }
        public ReactivePropertySlim<int> SelectingChIndex { get; }
        public ReactivePropertySlim<bool> IsChannelCopyMode { get; }
        public ReactivePropertySlim<bool> IsDynamicChannelCopyDestination { get; }
        /// <summary>
        /// There is one destination flag per channel, fixed at five, and all of them are cleared
        /// together with the dynamic destination flag when copy mode turns on.
        /// </summary>
        public ReactivePropertySlim<bool> IsSeparateChannel1CopyDestination { get; }
        public ReactivePropertySlim<bool> IsSeparateChannel2CopyDestination { get; }
        public ReactivePropertySlim<bool> IsSeparateChannel3CopyDestination { get; }
        public ReactivePropertySlim<bool> IsSeparateChannel4CopyDestination { get; }
        public ReactivePropertySlim<bool> IsSeparateChannel5CopyDestination { get; }

        public AudioEditorStateModel() 
        {
            EditMode = new ReactivePropertySlim<AudioEditMode>(AudioEditMode.Neutral);
            // The index starts at 0, while ChangeEditModeToNeutral sets -1, so code checking for
            // the neutral state cannot rely on -1 until a reset has run.
            SelectingChIndex = new ReactivePropertySlim<int>(0);
            IsChannelCopyMode = new ReactivePropertySlim<bool>(false);
            IsDynamicChannelCopyDestination = new ReactivePropertySlim<bool>(false);
            IsSeparateChannel1CopyDestination = new ReactivePropertySlim<bool>(false);
            IsSeparateChannel2CopyDestination = new ReactivePropertySlim<bool>(false);
            IsSeparateChannel3CopyDestination = new ReactivePropertySlim<bool>(false);
            IsSeparateChannel4CopyDestination = new ReactivePropertySlim<bool>(false);
            IsSeparateChannel5CopyDestination = new ReactivePropertySlim<bool>(false);

            // タブ変更でEditモードを解除する
            var editorStateModel = EditorStateModel.Instance;
            // When EditorStateModel.Instance is null the constructor returns here, so neither the
            // tab subscription nor the copy-mode subscription below is set up, and the properties
            // keep their initial values unlinked.
            if (editorStateModel == null)
                return;
            editorStateModel.DeviceTabState
                .Subscribe(_ =>
                {
                    ChangeEditModeToNeutral();
                });


            // Only the switch to true acts: every destination flag is set false so a new copy
            // starts with nothing chosen, while switching back to false leaves the flags as they
            // are.
            IsChannelCopyMode.Subscribe(x =>
            {
                if (x == true)
                {
                    IsDynamicChannelCopyDestination.Value = false;
                    IsSeparateChannel1CopyDestination.Value = false;
                    IsSeparateChannel2CopyDestination.Value = false;
                    IsSeparateChannel3CopyDestination.Value = false;
                    IsSeparateChannel4CopyDestination.Value = false;
                    IsSeparateChannel5CopyDestination.Value = false;
                }
            }
            );

        }
        /// <summary>
        /// The model is resolved from the Prism container on each access, and whether callers share
        /// one object depends on how the type is registered there.
        /// </summary>
        public static AudioEditorStateModel Instance => ContainerLocator.Container.Resolve<AudioEditorStateModel>();

        public void ChangeEditModeToNeutral()
        {
            EditMode.Value = AudioEditMode.Neutral;
            // -1 marks that no channel is selected, unlike the initial value of 0.
            SelectingChIndex.Value = -1;
        }
    }
    public class AudioTempSingleton
    {
        /// <summary>
        /// These are default parameters for four bands, with frequencies 100, 500, 5000 and 20000,
        /// gain 0 and Q 0.75. Only bands 1 and 4 carry a filter type, both PEQ, and Band1Freq alone
        /// is a ReactiveProperty rather than a ReactivePropertySlim.
        /// </summary>
        public ReactiveProperty<double> Band1Freq { get; } = new(100.0);
        public ReactivePropertySlim<double> Band1Gain { get; } = new(0.0);
        public ReactivePropertySlim<double> Band1QValue { get; } = new (0.75);
        public ReactivePropertySlim<EQFilterType> Band1FilterType { get; } = new (EQFilterType.PEQ);

        public ReactivePropertySlim<double> Band2Freq { get; } = new (500.0);
        public ReactivePropertySlim<double> Band2Gain { get; } = new (0.0);
        public ReactivePropertySlim<double> Band2QValue { get; } = new (0.75);

        public ReactivePropertySlim<double> Band3Freq { get; } = new (5000.0);
        public ReactivePropertySlim<double> Band3Gain { get; } = new (0.0);
        public ReactivePropertySlim<double> Band3QValue { get; } = new (0.75);

        public ReactivePropertySlim<double> Band4Freq { get; } = new (20000.0);
        public ReactivePropertySlim<double> Band4Gain { get; } = new (0.0);
        public ReactivePropertySlim<double> Band4QValue { get; } = new (0.75);
        public ReactivePropertySlim<EQFilterType> Band4FilterType { get; } = new (EQFilterType.PEQ);
    }

}
