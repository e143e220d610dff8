/*
 * Draws the add-in's icons in code and turns each bitmap into a COM picture object. Each public
 * method picks 16 or 32 pixels, calls one of four drawing methods and passes the result to
 * PictureDispConverter, which disposes the bitmap. All drawing methods share one pattern: a
 * transparent bitmap, anti-aliased strokes in the same light color, and per-size values chosen by
 * size <= 16. The 16 px icons therefore get the thinner, smaller values and the 32 px icons the
 * larger ones.
 */
using System.Drawing;

namespace Jalvavia.AddIn.Services
{
    public static class RibbonIconFactory
    {
        public static object CreatePicassoSmallIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreatePicassoBitmap(16));
        }

        public static object CreatePicassoLargeIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreatePicassoBitmap(32));
        }

        public static object CreateLicenseSmallIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateLicenseBitmap(16));
        }

        public static object CreateLicenseLargeIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateLicenseBitmap(32));
        }

        public static object CreateSheetCopySmallIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateSheetCopyBitmap(16));
        }

        public static object CreateSheetCopyLargeIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateSheetCopyBitmap(32));
        }

        public static object CreateScribeSmallIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateScribeBitmap(16));
        }

        public static object CreateScribeLargeIcon()
        {
            return PictureDispConverter.ToPictureDisp(CreateScribeBitmap(32));
        }

        /// <summary>
        /// At 16 px: inset is 1.6, the table is 12.8 across, rowHeight is 3.584, middleRowHeight is
        /// (12.8 - 3.584) / 2 = 4.608 and columnWidth is about 4.27. So topY is 5.184 and bottomY is
        /// 9.792.
        /// </summary>
        private static Bitmap CreatePicassoBitmap(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(236, 241, 248), size <= 16 ? 1.35f : 2.4f))
            using (var brush = new SolidBrush(Color.FromArgb(236, 241, 248)))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);

                // At 32 px the same formulas give an inset of 3.2, a table 25.6 across, rowHeight
                // 7.168, middleRowHeight 9.216, columnWidth about 8.53, topY 10.368 and bottomY
                // 19.584.
                var inset = size <= 16 ? 1.6f : 3.2f;
                var tableHeight = size - (inset * 2f);
                var tableWidth = size - (inset * 2f);
                var rowHeight = tableHeight * 0.28f;
                // Because the table is square, the bottom row comes out as high as the middle one.
                // At 16 px it runs from 9.792 to 14.4, again 4.608 high.
                var middleRowHeight = (tableWidth - rowHeight) / 2f;
                var columnWidth = tableHeight / 3f;

                var topY = inset + rowHeight;
                var bottomY = topY + middleRowHeight;

                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                graphics.DrawRectangle(pen, inset, inset, tableHeight, tableWidth);
                graphics.DrawLine(pen, inset, topY, inset + tableHeight, topY);
                graphics.DrawLine(pen, inset, bottomY, inset + tableHeight, bottomY);
                // The column lines start at topY rather than at the top edge, so the top row stays
                // one undivided band above the three columns.
                graphics.DrawLine(pen, inset + columnWidth, topY, inset + columnWidth, inset + tableWidth);
                graphics.DrawLine(pen, inset + (columnWidth * 2f), topY, inset + (columnWidth * 2f), inset + tableWidth);

                // The dots and strokes are placed relative to the top-left corner of the bottom
                // row's right-hand cell. FillEllipse takes the corner of each dot's bounding box,
                // not its center, so each dot extends right and down from the computed point.
                var bottomStartX = inset + (columnWidth * 2f);
                var bottomStartY = bottomY;

                graphics.FillEllipse(brush, bottomStartX + (columnWidth * 0.46f), bottomStartY + (middleRowHeight * 0.22f), size <= 16 ? 1.8f : 3.2f, size <= 16 ? 1.8f : 3.2f);
                graphics.FillEllipse(brush, bottomStartX + (columnWidth * 0.72f), bottomStartY + (middleRowHeight * 0.05f), size <= 16 ? 1.5f : 2.8f, size <= 16 ? 1.5f : 2.8f);
                graphics.FillEllipse(brush, bottomStartX + (columnWidth * 0.82f), bottomStartY + (middleRowHeight * 0.40f), size <= 16 ? 1.3f : 2.4f, size <= 16 ? 1.3f : 2.4f);
                graphics.FillEllipse(brush, bottomStartX + (columnWidth * 0.56f), bottomStartY + (middleRowHeight * 0.62f), size <= 16 ? 1.2f : 2.2f, size <= 16 ? 1.2f : 2.2f);
                // This stroke ends a tenth of a middle row height above bottomY, so it crosses the
                // row line into the middle row. At 16 px its end is at about (14.31, 9.33).
                graphics.DrawLine(pen, bottomStartX + (columnWidth * 0.78f), bottomStartY + (middleRowHeight * 0.15f), bottomStartX + (columnWidth * 0.98f), bottomStartY - (middleRowHeight * 0.10f));
                graphics.DrawLine(pen, bottomStartX + (columnWidth * 0.70f), bottomStartY + (middleRowHeight * 0.48f), bottomStartX + (columnWidth * 0.97f), bottomStartY + (middleRowHeight * 0.52f));
            }

            return bitmap;
        }

        private static Bitmap CreateLicenseBitmap(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(236, 241, 248), size <= 16 ? 1.35f : 2.2f))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);

                // At 16 px this gives an inset of 2.2, a body 11.6 square and corner circles 2.4
                // across; at 32 px the values are 4, 24 and 4.5.
                var inset = size <= 16 ? 2.2f : 4f;
                var width = size - (inset * 2f);
                var height = size - (inset * 2f);
                var corner = size <= 16 ? 2.4f : 4.5f;

                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                // DrawArc measures angles in degrees clockwise from the positive x axis, so 90
                // points straight down. The two top corners are three-quarter loops (sweep 270)
                // and the two bottom ones are half circles (sweep 180). Each arc's circle
                // straddles the body edge, because its box starts 0.6 corner left of the left edge
                // or 0.4 corner left of the right edge.
                graphics.DrawArc(pen, inset - (corner * 0.6f), inset, corner, corner, 90f, 270f);
                graphics.DrawLine(pen, inset + (corner * 0.45f), inset, inset + width - (corner * 0.45f), inset);
                graphics.DrawArc(pen, inset + width - (corner * 0.4f), inset, corner, corner, 180f, 270f);
                // The side lines sit 0.1 corner outside the body, at x 14.04 and 1.96 for the 16
                // px icon. They stop half a corner short of each end so they meet the arcs.
                graphics.DrawLine(pen, inset + width + (corner * 0.1f), inset + (corner * 0.5f), inset + width + (corner * 0.1f), inset + height - (corner * 0.5f));
                graphics.DrawArc(pen, inset + width - (corner * 0.4f), inset + height - corner, corner, corner, 270f, 180f);
                graphics.DrawLine(pen, inset + width - (corner * 0.45f), inset + height, inset + (corner * 0.45f), inset + height);
                graphics.DrawArc(pen, inset - (corner * 0.6f), inset + height - corner, corner, corner, 0f, 180f);
                graphics.DrawLine(pen, inset - (corner * 0.1f), inset + height - (corner * 0.5f), inset - (corner * 0.1f), inset + (corner * 0.5f));

                // The three lines sit at 33, 54 and 75 percent of the height. At 16 px that is y
                // 6.03, 8.46 and 10.9, running from x 4.36 to 12.12, with the last line ending at
                // 10.8.
                var bodyX = inset + (corner * 0.9f);
                var bodyRight = inset + width - (corner * 0.7f);
                var line1 = inset + (height * 0.33f);
                var line2 = inset + (height * 0.54f);
                var line3 = inset + (height * 0.75f);

                graphics.DrawLine(pen, bodyX, line1, bodyRight, line1);
                graphics.DrawLine(pen, bodyX, line2, bodyRight, line2);
                graphics.DrawLine(pen, bodyX, line3, bodyRight - (corner * 0.55f), line3);
            }

            return bitmap;
        }

        private static Bitmap CreateSheetCopyBitmap(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(236, 241, 248), size <= 16 ? 1.2f : 2.2f))
            using (var fillBrush = new SolidBrush(Color.FromArgb(236, 241, 248)))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);

                // Unlike the other icons, these are fixed pixel values, not fractions of size. At
                // 16 px the first outline covers x 2.2 to 9.2 and y 3.2 to 12.2, and the second
                // covers x 6.2 to 13.2 and y 1.8 to 10.8, so the two overlap.
                var sheetWidth = size <= 16 ? 7f : 13f;
                var sheetHeight = size <= 16 ? 9f : 17f;
                var firstX = size <= 16 ? 2.2f : 4f;
                var firstY = size <= 16 ? 3.2f : 6f;
                var secondX = size <= 16 ? 6.2f : 10f;
                var secondY = size <= 16 ? 1.8f : 3f;

                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;

                graphics.DrawRectangle(pen, firstX, firstY, sheetWidth, sheetHeight);
                graphics.DrawRectangle(pen, secondX, secondY, sheetWidth, sheetHeight);

                // The line runs below both outlines, from under the first to under the second. At
                // 16 px it goes from (5.35, 13.0) to (10.05, 11.6).
                var startX = firstX + (sheetWidth * 0.45f);
                var startY = firstY + sheetHeight + (size <= 16 ? 0.8f : 1.8f);
                var endX = secondX + (sheetWidth * 0.55f);
                var endY = secondY + sheetHeight + (size <= 16 ? 0.8f : 1.8f);

                graphics.DrawLine(pen, startX, startY, endX, endY);
                // The triangle's tip is the line's end point, and its other two corners lie up and
                // to the left of it. At 16 px they are offset by (2.2, 0.8) and (0.8, 2.2), at 32
                // px by (4, 1.4) and (1.4, 4).
                graphics.FillPolygon(fillBrush, new[]
                {
                    new PointF(endX, endY),
                    new PointF(endX - (size <= 16 ? 2.2f : 4f), endY - (size <= 16 ? 0.8f : 1.4f)),
                    new PointF(endX - (size <= 16 ? 0.8f : 1.4f), endY - (size <= 16 ? 2.2f : 4f))
                });
            }

            return bitmap;
        }

        private static Bitmap CreateScribeBitmap(int size)
        {
            var bitmap = new Bitmap(size, size);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(236, 241, 248), size <= 16 ? 1.25f : 2.2f))
            using (var brush = new SolidBrush(Color.FromArgb(236, 241, 248)))
            {
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(Color.Transparent);

                var inset = size <= 16 ? 2f : 4f;
                var width = size - (inset * 2f);
                var height = size - (inset * 2f);
                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
                pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                graphics.DrawRectangle(pen, inset, inset, width, height);

                // The lines run from 20% to 72% of the width. At 16 px they sit at y 5.6, 8 and
                // 10.4 from x 4.4 to 10.64, and the last one ends 18% of the width sooner, at
                // 8.48.
                var lineX = inset + (width * 0.2f);
                var lineRight = inset + (width * 0.72f);
                var y1 = inset + (height * 0.3f);
                var y2 = inset + (height * 0.5f);
                var y3 = inset + (height * 0.7f);

                graphics.DrawLine(pen, lineX, y1, lineRight, y1);
                graphics.DrawLine(pen, lineX, y2, lineRight, y2);
                graphics.DrawLine(pen, lineX, y3, lineRight - (width * 0.18f), y3);

                // The right-pointing arrow sits between the second and third lines. At 16 px its
                // shaft runs from x 8.84 to 12.2 at y 9.56, and the triangle's tip is the shaft's
                // end, with its base at x 10.52 spanning y 8.36 to 10.76.
                var arrowX = inset + (width * 0.75f);
                var arrowY = inset + (height * 0.63f);
                graphics.DrawLine(pen, arrowX - (width * 0.18f), arrowY, arrowX + (width * 0.1f), arrowY);
                graphics.FillPolygon(brush, new[]
                {
                    new PointF(arrowX + (width * 0.1f), arrowY),
                    new PointF(arrowX - (width * 0.04f), arrowY - (height * 0.1f)),
                    new PointF(arrowX - (width * 0.04f), arrowY + (height * 0.1f))
                });
            }

            return bitmap;
        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture. No
        /// instance is created; the private constructor only supplies the class id string that
        /// AxHost's constructor requires.
        /// </summary>
        private sealed class PictureDispConverter : System.Windows.Forms.AxHost
        {
            private PictureDispConverter()
                : base("59EE46BA-677D-4d20-BF10-8D8067CB8B83")
            {
            }

            /// <summary>
            /// Wraps the bitmap in a COM picture object, which holds its own copy, and disposes the
            /// bitmap.
            /// </summary>
            public static object ToPictureDisp(Image image)
            {
                // The image is disposed even if the conversion throws, so callers must not use it
                // afterwards.
                using (image)
                {
                    return GetIPictureDispFromPicture(image);
                }
            }
        }
    }
}
