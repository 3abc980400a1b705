/*
 * Exposes a reactive change flag that the Newtonsoft attribute keeps out of JSON serialization.
 */
using Newtonsoft.Json;
using Reactive.Bindings;

namespace DigitalMicrophoneManager.Models.Interfaces
{
	public interface IDirtyFlag
	{
		/// <summary>
		/// 値が変更されているかどうか
		/// </summary>
		[JsonIgnore]
		ReactivePropertySlim<bool> IsDirty { get; }
	}
}
