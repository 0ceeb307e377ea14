/*
 * Draws the application icon with System.Drawing at six square sizes and packs them into one
 * multi-resolution .ico file. GenerateAppIcon renders each size through RenderIconBitmap.
 * RenderIconBitmap layers a faint outer glow, a rounded dark tile with a bright border, and a
 * six-vertex gradient shape, using CreateRoundedRectanglePath for the tile outlines.
 * SaveBitmapsAsIcon then writes the ICO header, one directory entry per bitmap, and the
 * PNG-encoded images in that same order. GenerateAppIcon owns the bitmaps and disposes them after
 * saving.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace ORSMPad;

public static class IconGenerator
{
    public static void GenerateAppIcon(string outputPath = "app_icon.ico")
    {
        // 各サイズのプレビューをレンダリングして保存
        int[] sizes = { 256, 128, 64, 48, 32, 16 };
        // The order of this list is the order of the directory entries and image data in the
        // written file, largest size first.
        var bitmaps = new System.Collections.Generic.List<System.Drawing.Bitmap>();

        foreach (var size in sizes)
        {
            bitmaps.Add(RenderIconBitmap(size));
        }

        // .ico形式で保存（複数サイズを含むアイコンファイル）
        SaveBitmapsAsIcon(bitmaps, outputPath);

        foreach (var b in bitmaps) b.Dispose();
    }

    private static System.Drawing.Bitmap RenderIconBitmap(int size)
    {
        var bitmap = new System.Drawing.Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            float mid = size / 2f;
            // Half the tile's side; every shape is scaled from size, so this is about 110 px at
            // 256 px and about 6.9 px at 16 px.
            float rSize = size * 0.43f; // ラウンド角丸矩形の半径

            // 1. グラスモーフィズム発光（外側の光彩）
            for (int i = 3; i >= 1; i--)
            {
                // Three rings are drawn from outermost (i = 3) inward. At size 256, ring 3 has
                // half-side 110.08 + 11.52 = 121.6 and alpha 25 × (4 − 3) = 25, rising to 75 for
                // the innermost ring, so the glow fades outward.
                float s = rSize + i * size * 0.015f;
                using (var glowPath = CreateRoundedRectanglePath(mid - s, mid - s, s * 2, s * 2, s * 0.4f))
                using (var glowPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(25 * (4 - i), 0, 198, 255), size * 0.03f))
                {
                    g.DrawPath(glowPen, glowPath);
                }
            }

            // 2. メイン背景（ダークチタニウム・スペースブラック）と、鋭いシアングレーンボーダー
            using (var bgPath = CreateRoundedRectanglePath(mid - rSize, mid - rSize, rSize * 2, rSize * 2, rSize * 0.4f))
            using (var bgBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                new System.Drawing.PointF(0, 0), new System.Drawing.PointF(size, size),
                System.Drawing.Color.FromArgb(255, 32, 36, 46),
                System.Drawing.Color.FromArgb(255, 10, 12, 18)))
            using (var borderPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(220, 0, 210, 255), Math.Max(1.5f, size * 0.025f)))
            {
                // The tile is filled before it is stroked so the border stays on top. The border
                // width is floored at 1.5 px because size × 0.025 is only 0.4 px at 16 px.
                g.FillPath(bgBrush, bgPath);
                g.DrawPath(borderPen, bgPath);
            }

            // 3. 超モダンな抽象モジュール群（6スライス）とグロー効果
            var pts = new System.Drawing.PointF[]
            {
                new System.Drawing.PointF(mid + size * 0.08f, mid - size * 0.38f),
                new System.Drawing.PointF(mid - size * 0.24f, mid + size * 0.03f),
                new System.Drawing.PointF(mid - size * 0.02f, mid + size * 0.03f),
                new System.Drawing.PointF(mid - size * 0.12f, mid + size * 0.38f),
                new System.Drawing.PointF(mid + size * 0.26f, mid - size * 0.03f),
                new System.Drawing.PointF(mid + size * 0.04f, mid - size * 0.03f)
            };

            // The six points form one closed zig-zag outline from 0.38 × size above the centre to
            // 0.38 × size below it. The outline is stroked wide first and then filled, so the fill
            // covers the inner half of the glow stroke and only its outer part shows.
            using (var zipPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                zipPath.AddPolygon(pts);
                
                // グラスモーフィズムなネオングロー（太い外側の透明な光）
                using (var glowPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(160, 0, 220, 255), size * 0.08f))
                {
                    // Round joins keep the sharp polygon corners from producing long miter spikes
                    // on the thick stroke.
                    glowPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    g.DrawPath(glowPen, zipPath);
                }

                // 垂直グラデーション：水晶のシアンブルーからプレミアムゴールドへ
                using (var zipBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                    new System.Drawing.PointF(0, mid - size * 0.4f), new System.Drawing.PointF(0, mid + size * 0.4f),
                    System.Drawing.Color.FromArgb(255, 0, 245, 255),
                    System.Drawing.Color.FromArgb(255, 255, 215, 0)))
                {
                    // The gradient runs vertically from 0.4 × size above the centre to 0.4 × size
                    // below it, so the shape shades from cyan at the top to gold at the bottom.
                    g.FillPath(zipBrush, zipPath);
                }

                // きらりと光る白い芯（ハイライト）
                using (var hPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(180, 255, 255, 255), Math.Max(1, size * 0.015f)))
                {
                    hPen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                    g.DrawPath(hPen, zipPath);
                }
            }
        }
        // The Graphics object is disposed before returning; the caller owns the bitmap and must
        // dispose it.
        return bitmap;
    }

    /// <summary>
    /// Builds a closed rounded rectangle from four quarter arcs, clockwise from the top-left corner
    /// at 180°, each with diameter 2 × radius. GraphicsPath joins consecutive arcs with straight
    /// edges, and CloseFigure adds the left edge. Callers pass a radius of 0.4 × the half-side, so
    /// the diameter is 0.4 × the width and the corners never overlap.
    /// </summary>
    private static System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectanglePath(float x, float y, float width, float height, float radius)
    {
        var path = new System.Drawing.Drawing2D.GraphicsPath();
        float d = radius * 2;
        path.AddArc(x, y, d, d, 180, 90);
        path.AddArc(x + width - d, y, d, d, 270, 90);
        path.AddArc(x + width - d, y + height - d, d, d, 0, 90);
        path.AddArc(x, y + height - d, d, d, 90, 90);
        path.CloseFigure();
        return path;
    }

    /// <summary>
    /// Writes an ICO file as a 6-byte header, one 16-byte entry per image, then the image data.
    /// Each image is PNG-encoded into memory first, because its entry must hold the byte length and
    /// offset before any data is written. BinaryWriter writes little-endian, as the format
    /// requires.
    /// </summary>
    private static void SaveBitmapsAsIcon(System.Collections.Generic.List<System.Drawing.Bitmap> bitmaps, string outputPath)
    {
        using (var fs = new FileStream(outputPath, FileMode.Create))
        using (var writer = new BinaryWriter(fs))
        {
            // ICONDIR (Header) : 2byte(予約=0), 2byte(画像の種類=1[ICO]), 2byte(画像数)
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)bitmaps.Count);

            // The first image starts right after the header and directory: with six images that is
            // 6 + 16 × 6 = 102, and each later offset adds the previous image's PNG length.
            int dataOffset = 6 + (16 * bitmaps.Count);

            // ICONDIRENTRY (各画像のメタ情報) : 16byte * 枚数
            var imageBytesList = new System.Collections.Generic.List<MemoryStream>();
            foreach (var b in bitmaps)
            {
                var ms = new MemoryStream();
                b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                imageBytesList.Add(ms);

                // In the ICO format a width or height byte of 0 stands for 256, since 256 does not
                // fit in a byte.
                byte w = b.Width >= 256 ? (byte)0 : (byte)b.Width;
                byte h = b.Height >= 256 ? (byte)0 : (byte)b.Height;

                writer.Write(w);
                writer.Write(h);
                writer.Write((byte)0); // カラーパレット数
                writer.Write((byte)0); // 予約
                writer.Write((short)1); // カラー面数
                writer.Write((short)32); // 1ピクセルあたりのビット数 (ARGB 32bit)
                writer.Write((int)ms.Length); // 画像データのサイズ
                writer.Write(dataOffset); // データ開始位置

                dataOffset += (int)ms.Length;
            }

            // 画像バイナリデータ本体を書き込む
            foreach (var ms in imageBytesList)
            {
                // The data is written in the same order as the entries, so the offsets computed
                // above line up with it.
                writer.Write(ms.ToArray());
                ms.Dispose();
            }
        }
    }
}
