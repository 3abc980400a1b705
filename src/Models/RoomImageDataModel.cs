/*
 * Holds the room's background image: file name, type, opacity, top-left position, rotation, scale,
 * original size and the loaded bitmap. ImageRect is derived as the original size times the scale,
 * placed at the top-left. OpenFile loads a user-chosen file, resets position and scale, and
 * records an undo snapshot. LoadFileFromProjectFile restores only the bitmap and original size,
 * leaving the stored placement alone. The editing methods turn a dragged rectangle, width or
 * height back into a top-left and a single scale factor, so the image keeps its aspect ratio.
 */
using DigitalMicrophoneManager.Domains;
using DigitalMicrophoneManager.Enums;
using DigitalMicrophoneManager.Models.Serialize;
using DigitalMicrophoneManager.Models.Undo;
using DigitalMicrophoneManager.Resources;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DigitalMicrophoneManager.Models;

/// <summary>
/// 部屋の背景画像の情報を保持するモデルクラス
/// </summary>
public class RoomImageDataModel : DmmModel
{
    /// <summary>
    /// 背景の矩形
    /// </summary>
    public ReactiveProperty<LengthRect> ImageRect { get; }

    #region データのシリアライズ対象

    /// <summary>
    /// ファイル名
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<string>))]
    public ReactivePropertySlim<string> ImageFileName { get; } = new();

    /// <summary>
    /// タイプ（ベクター、ラスター）
    /// </summary>
    public ReactivePropertySlim<ImageType> ImageType { get; } = new(Enums.ImageType.Svg);

    /// <summary>
    /// 背景画像の不透明度
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<int>))]
    public ReactivePropertySlim<int> ImageOpacityPercentage { get; } = new(100);

    /// <summary>
    /// 背景画像の左上（defaultが左上）
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<LengthPoint>))]
    public ReactivePropertySlim<LengthPoint> ImageTopLeft { get; } = new();

    /// <summary>
    /// 背景画像の回転
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<double>))]
    public ReactivePropertySlim<double> ImageRotation { get; } = new(0);

    /// <summary>
    /// 背景画像の拡大率
    /// </summary>
    [JsonConverter(typeof(ReactivePropertyConverter<double>))]
    public ReactivePropertySlim<double> ImageScaleFactor { get; } = new(1);

    /// <summary>
    /// 背景画像（元の大きさが必要なので保持）
    /// </summary>
    [JsonIgnore]
    public ReactivePropertySlim<Size> OriginalImageSizePixel { get; } = new();

    /// <summary>
    /// 画像のリソース
    /// </summary>
    [JsonIgnore]
    public ReactivePropertySlim<BitmapImage> BitmapResource { get; } = new();

    #endregion

    #region コンストラクタ

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public RoomImageDataModel()
    {
        var editorStateModel = EditorStateModel.Instance;

        // For example, an 800x600 original at scale 0.5 with its top-left at (0, 0) yields a
        // 400x300 pixel rectangle at (0, 0).
        ImageRect = OriginalImageSizePixel.CombineLatest(ImageTopLeft, ImageScaleFactor,
            (size, point, scale) => LengthRect.FromPixel(point.X.Pixel, point.Y.Pixel, size.Width * scale, size.Height * scale))
           .ToReactiveProperty()
           .AddTo(Disposable);

        // 背景画像の設定が変わったらDirtyフラグを立てる
        var backgroundValues = ImageOpacityPercentage.CombineLatest(ImageTopLeft, ImageRotation, ImageScaleFactor, (a, b, c, d) => 0);

        // The combined value 0 is discarded; only the notification matters. Opacity, position,
        // rotation or scale changes mark the project dirty, while file name and bitmap are not
        // part of this stream.
        backgroundValues.Subscribe(_ => UpdateDirtyFlag());
    }

    #endregion

    #region ファイル操作

    /// <summary>
    /// 背景画像ファイルを読み込む
    /// </summary>
    public void OpenFile()
    {
        try
        {
            // A null or empty path means no file was chosen, and nothing changes.
            var openFilePath = DmmFile.ShowOpenFileDialog("Image files(*.png; *.jpg; *.jpeg; *.bmp)|*.png;*.jpg;*.jpeg;*.bmp|PNG files (*.png)|*.png|JPEG files (*.jpg;*.jpeg)|*.jpg;*.jpeg|BMP files (*.bmp)|*.bmp");
            if (string.IsNullOrEmpty(openFilePath)) return;

            var bitmapImage = new BitmapImage();

            using var fileStream = File.OpenRead(openFilePath);
            bitmapImage.BeginInit();
            // OnLoad decodes the whole image during EndInit, so Width and Height are available
            // immediately and the bitmap does not keep reading the file afterwards.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriSource = new Uri(openFilePath);
            bitmapImage.EndInit();
            fileStream.Close();

            ImageFileName.Value = openFilePath;
            BitmapResource.Value = bitmapImage;

            // 原寸大の大きさ
            var origWidthPx = BitmapResource.Value.Width;
            var origHeightPx = BitmapResource.Value.Height;

            // A newly opened image starts at the origin at scale 1. WPF reports the bitmap's Width
            // and Height in device-independent units, which match pixel counts only for 96-DPI
            // images.
            ImageTopLeft.Value = LengthPoint.FromPixel(0, 0);
            OriginalImageSizePixel.Value = new Size(origWidthPx, origHeightPx);
            ImageScaleFactor.Value = 1;

            // The snapshot is taken after every field is set, so one undo step covers the whole
            // load.
            UndoManager.Instance?.TakeSnapshot();
        }
        catch (Exception)
        {
            // Any failure, whether in decoding or in file access, is reported as an invalid image
            // format.
            DmmMessageDialog.Show(DmmDialogMessage.ImageFileFormatInvalidError);
        }
    }

    /// <summary>
    /// プロジェクトファイルに保存されていた背景画像を読み込む
    /// </summary>
    /// <param name="stream"></param>
    public void LoadFileFromProjectFile(MemoryStream stream)
    {
        var bitmapImage = new BitmapImage();
        // The stream is rewound because the bitmap decoder reads from its current position.
        stream.Position = 0;

        // バグ対応 1/3
        bitmapImage.BeginInit();
        // With OnLoad the image is fully decoded at EndInit, so the bitmap does not need the
        // stream afterwards.
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.CreateOptions = BitmapCreateOptions.None;
        bitmapImage.StreamSource = stream;
        bitmapImage.EndInit();

        // 重要
        // 重要
        // 重要
        bitmapImage.Freeze();

        // The bitmap was frozen above, which makes it immutable and usable from threads other than
        // the one that created it.
        BitmapResource.Value = bitmapImage;

        // 画像のサイズはリストアしても変えないので
        // ここで OriginalImage の画像の幅・高さを指定し直す
        var origWidthPx = BitmapResource.Value.Width;
        var origHeightPx = BitmapResource.Value.Height;

        // Only the original size is reset; top-left, scale, rotation and opacity keep the values
        // already restored from the project file.
        OriginalImageSizePixel.Value = new Size(origWidthPx, origHeightPx);
    }

    #endregion

    #region 矩形の操作

    /// <summary>
    /// 矩形の位置情報をまとめて受け取って判断する
    /// </summary>
    /// <param name="newRect"></param>
    public void SetNewRect(LengthRect newRect)
    {
        // 両者とも(left, bottom) = (0, 0)
        var previousRect = ImageRect.Value;

        // 以前のアスペクト比
        var previousAspect = previousRect.Height.Pixel / previousRect.Width.Pixel;
        // 操作後のアスペクト比
        var aspect = newRect.Height.Pixel / newRect.Width.Pixel;

        // The side that changed relatively more sets the scale. For example, with an 800x600
        // original drawn at 400x300 (aspect 0.75), a new 500x300 rectangle (aspect 0.6) takes the
        // width branch: 500 / 800 = 0.625, giving 500x375.
        var origSize = OriginalImageSizePixel.Value;

        var scaleFactor = previousAspect > aspect
            ? newRect.Width.Pixel / origSize.Width
            : newRect.Height.Pixel / origSize.Height;

        ImageTopLeft.Value = LengthPoint.FromMm(newRect.X.Mm, newRect.Y.Mm);
        // A zero-sized rectangle yields 0/0 = NaN, which is stored as scale 0 instead.
        ImageScaleFactor.Value = double.IsNaN(scaleFactor) ? 0 : scaleFactor;
    }

    /// <summary>
    /// 矩形の左上の位置をセットする
    /// </summary>
    /// <param name="topLeft">画像の左上を表す値</param>
    public void SetTopLeft(LengthPoint topLeft)
    {
        ImageTopLeft.Value = topLeft;
    }

    /// <summary>
    /// 矩形の幅をセットする
    /// </summary>
    /// <param name="width">画像幅</param>
    public void SetWidth(Length width)
    {
        // Only the scale changes, so the height follows at the original aspect; a width of 400 px
        // on an 800 px original gives 0.5.
        ImageScaleFactor.Value = width.Pixel / OriginalImageSizePixel.Value.Width;
    }

    /// <summary>
    /// 矩形の高さをセットする
    /// </summary>
    /// <param name="height">画像高さ</param>
    public void SetHeight(Length height)
    {
        // Likewise, a height of 300 px on a 600 px original gives scale 0.5, and the width
        // follows.
        ImageScaleFactor.Value = height.Pixel / OriginalImageSizePixel.Value.Height;
    }

    #endregion

    #region 保存・リストア

    /// <summary>
    /// 子要素の親子関係を設定する（子要素なし）
    /// </summary>
    public override void SetupChildren()
    {
    }

    #endregion
}
