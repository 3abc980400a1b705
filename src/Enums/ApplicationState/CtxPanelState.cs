/*
 * Eleven context panel states, numbered 0 to 10 in declaration order.
 */
namespace DigitalMicrophoneManager.Enums
{
    public static class ApplicationState
    {
        /// <summary>
        /// Nested inside a static class, so code refers to it as ApplicationState.CtxPanelState.
        /// </summary>
        public enum CtxPanelState
        {
            DeviceList,
            GridSetting,
            ImageSetting,
            RoomSetting,
            DynamicAreaSetting,
            SeparateChannelSetting,
            ExclusionAreaSetting,
            CameraAreaSetting,
            DeviceSelecting,
            AudioSetting,
            SpeakerSetting,
        }
    }
}
