/*
 * Keeps the list of placed microphones and allows at most sixteen. AddSpeaker creates a speaker at
 * the room's ceiling height with the lowest free key and selects it. It sends its setting on a
 * background task and records an undo snapshot. RemoveSelectedSpeaker sends the setting for the
 * selected speaker, removes it, moves the selection to the last remaining speaker and snapshots.
 * IssueNewKey finds the smallest positive key not yet in use.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DigitalMicrophoneManager.Models;

/// <summary>
/// 部屋に配置したマイクの情報を保持するモデルクラス
/// </summary>
public class RoomSpeakerMarkersModel : DmmModel
{
    /// <summary>
    /// マイクのコレクション
    /// </summary>
    public ReactiveCollection<SpeakerModel> Speakers { get; set; } = new ReactiveCollection<SpeakerModel>();

    private ReactivePropertySlim<int> _currentIdx;

    /// <summary>
    /// マイクをさらに配置できるかどうか
    /// </summary>
    public ReadOnlyReactiveProperty<bool> IsIssuable { get; set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public RoomSpeakerMarkersModel()
    {
        // True while the count is 15 or less, so adding stops once sixteen speakers exist.
        IsIssuable = Speakers.ObserveProperty(c => c.Count).Select(x => x <= 15).ToReadOnlyReactiveProperty();
    }

    /// <summary>
    /// マイク（スピーカー）を追加する
    /// </summary>
    public void AddSpeaker()
    {
        if (!this.IsIssuable.Value) return;

        var editorStateModel = EditorStateModel.Instance;
        if (editorStateModel == null) return;

        // The new speaker's installation height is the room's current ceiling height.
        var height = this.GetParent<RoomDataModel>().RoomVerticalHeight.Value.Mm;

        var newSpeaker = new SpeakerModel(1, 1, 1, 1.0) { InstallationHeight = { Value = Length.FromMm(height) }, Key = { Value = IssueNewKey(Speakers) }, Parent = this };
        this.Speakers.Add(newSpeaker);

        editorStateModel.UpdateSpeakerSelection(newSpeaker);

        // The send runs on the thread pool without being awaited, so the snapshot below is taken
        // before it completes.
        _ = Task.Run(async () =>
        {
            await newSpeaker.SendSpeakerSetting(newSpeaker.GetHashCode(), true);
        });

        UndoManager.Instance?.TakeSnapshot();
    }

    /// <summary>
    /// マイク（スピーカー）を削除する
    /// </summary>
    public void RemoveSelectedSpeaker()
    {
        var editorStateModel = EditorStateModel.Instance;
        if (editorStateModel == null) return;

        var selectedSpeaker = editorStateModel.CurrentSelectedSpeaker.Value;
        if (selectedSpeaker == null) return;

        _ = Task.Run(async () =>
        {
            await selectedSpeaker.SendSpeakerSetting(selectedSpeaker.GetHashCode(), false);
        });

        // Selection then moves to the last remaining speaker, or to null when none are left.
        this.Speakers.Remove(this.Speakers.Where(x => x == selectedSpeaker).FirstOrDefault());

        editorStateModel.UpdateSpeakerSelection(this.Speakers.LastOrDefault());

        UndoManager.Instance?.TakeSnapshot();
    }

    /// <summary>
    /// 新しいキー値を発行する
    /// </summary>
    /// <param name="speakers">キー値が既存の値と被ってはならないので既存の値が必要</param>
    /// <returns>新しいキー値</returns>
    public int IssueNewKey(ReactiveCollection<SpeakerModel> speakers)
    {
        var exisitingKeys = new[] { 0 }.Concat(speakers.Select(x => x.Key.Value)).ToArray();
        // Returns the smallest number after an existing key that is itself free. For keys {1, 2,
        // 4} the set becomes {0, 1, 2, 4}, the candidates are 3 and 5, and the result is 3. An
        // empty list yields 1.
        return exisitingKeys.Where(x => !exisitingKeys.Contains(x + 1)).Select(x => x + 1).Min();
    }

    /// <summary>
    /// 子要素の親子関係を設定する（子要素なし）
    /// </summary>
    public override void SetupChildren()
    {
    }
}
