/*
 * Update query parameters for one device model, whose enum name becomes the AppCode; the
 * constructor goes through the setter, so AppCode is set from creation and follows every later
 * change of modelType.
 */
using DigitalMicrophoneManager.Enums;

namespace DigitalMicrophoneManager.Models.Update
{
    /// <summary>
    /// 機器ファームウェアの最新バージョンを問い合わせるためのパラメータ (機種名がアプリケーションコード)
    /// </summary>
    public class FWUpdateParamsModel : UpdateServiceBase
    {
        private DeviceModelType _modelType;

        public FWUpdateParamsModel(DeviceModelType modelType)
        {
            this.modelType = modelType;
        }

        public DeviceModelType modelType
        {
            get => _modelType;
            set
            {
                _modelType = value;
                AppCode = value.ToString();
            }
        }
    }
}
