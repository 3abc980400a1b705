/*
 * Exposes a reactive preset change flag that the Newtonsoft attribute keeps out of JSON
 * serialization.
 */
using Newtonsoft.Json;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Models.Interfaces
{
	public interface IPresetDirtyFlag
	{
		/// <summary>
		/// プリセットが選択中にパラメータが変更されているかどうか
		/// </summary>
		[JsonIgnore]
		ReactivePropertySlim<bool> IsPresetDirty { get; }
	}
}
