namespace DigitalMicrophoneManager.Enums
{
    /// <summary>
    /// UI上の数値とデバイスで使う数値が異なるため表1として別途定義する
    /// </summary>
    public enum DanteLatency
    {
        //0.25msec
        _250usec = 1,

        //0.5msec
        _500usec = 2,

        //1msec
        _1msec = 3,

        //2msec
        _2msec = 4,

        //5msec
        _5msec = 5,
    }
}
