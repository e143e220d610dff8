/*
 * Lays out spreadsheet data as a table of lines and text boxes in a new sketch on the active sheet
 * of an Inventor drawing. BuildTable converts template millimetre sizes to sketch centimetres and
 * places the table's top edge at the anchor, centred horizontally on the sheet. It removes earlier
 * table sketches whose stored rectangles overlap the new one, then draws grid segments and cell
 * text inside a single Edit/ExitEdit pair. Merged cells hide their interior grid segments and get
 * one text box spanning the merged area. The final rectangle is saved as attributes on the sketch,
 * so a later build can find and replace overlapping tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Inventor;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    /// <summary>
    /// Строит таблицу на эскизе листа чертежа Inventor.
    /// Размеры шаблона в мм, координаты эскиза в см (мм × 0.1).
    /// </summary>
    public sealed class InventorTableBuilder
    {
        /// <summary>
        /// Attribute set and keys under which each table sketch records its bounding rectangle in
        /// sketch centimetres; SaveTableBounds writes them and TryReadBounds reads them back during
        /// overlap checks.
        /// </summary>
        private const string TableAttrSet = "PICASSO_TABLE_META";
        private const string TableAttrX0 = "X0";
        private const string TableAttrY0 = "Y0";
        private const string TableAttrW = "W";
        private const string TableAttrH = "H";
        /// <summary>
        /// Template sizes are millimetres while sketch coordinates are centimetres, so every size
        /// crosses these factors once on the way in and once on the way out.
        /// </summary>
        private const double MmToSketchCm = 0.1;
        private const double SketchCmToMm = 10.0;

        public TableBuildResult BuildTable(
            Application app,
            DrawingDocument document,
            ExcelTableData tableData,
            TableTemplate settings)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (tableData == null) throw new ArgumentNullException(nameof(tableData));
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            // Both counts must be positive; every later list is sized from them.
            RangeInfo range = tableData.RangeInfo;
            if (range.RowCount <= 0 || range.ColCount <= 0)
                throw new InvalidOperationException("Не удалось определить диапазон Excel.");

            // Pads or trims the template's own alignment list in place, so the caller's settings
            // object ends up with exactly one entry per column.
            SyncAlignmentListSize(settings.ColumnTextAlignments, range.ColCount);

            // Both lists come back in millimetres with exactly one entry per column or row, which
            // the grid and text loops index directly.
            List<double> colWidthsMm = BuildEffectiveColumnWidths(tableData, settings, range.ColCount);
            List<double> rowHeightsMm = BuildEffectiveRowHeights(tableData, settings, range.RowCount);

            Sheet sheet = document.ActiveSheet;
            TransientGeometry tg = app.TransientGeometry;

            var colW = new List<double>();
            var rowH = new List<double>();
            foreach (double w in colWidthsMm) colW.Add(w * MmToSketchCm);
            foreach (double h in rowHeightsMm) rowH.Add(h * MmToSketchCm);

            double totalWcm = 0.0;
            double totalHcm = 0.0;
            foreach (double cw in colW) totalWcm += cw;
            foreach (double rh in rowH) totalHcm += rh;

            // AnchorX is an offset from the sheet's horizontal centre and AnchorY is the table's
            // top edge. Example: sheet width 42 cm, AnchorX 0, total width 18 cm gives x0 = 21 − 9
            // = 12 cm.
            double anchorXcm = sheet.Width / 2.0 + settings.AnchorX * MmToSketchCm;
            double anchorYcm = settings.AnchorY * MmToSketchCm;
            double x0 = anchorXcm - totalWcm / 2.0;
            // y0 is the bottom edge, so the table hangs downward from the anchor; row 0 is drawn
            // at y0 and higher row indices sit above it.
            double y0 = anchorYcm - totalHcm;

            // Runs before the new sketch is named, so the names of deleted table sketches become
            // free again for MakeUniqueSketchName.
            DeleteOverlappingTables(sheet, x0, y0, totalWcm, totalHcm);

            // May return null; AddSketchText then creates text boxes without a style argument.
            TextStyle tableTextStyle = GetOrCreateTableTextStyle(document, settings);

            DrawingSketch sketch = CreateSketchSafely(app, document, sheet);
            // The shared name prefix is what DeleteOverlappingTables filters on in later builds.
            sketch.Name = MakeUniqueSketchName(sheet);
            sketch.Edit();
            // ExitEdit sits in finally so the sketch is not left in edit mode if drawing throws.
            try
            {
                DrawGrid(sketch, tg, x0, y0, colW, rowH, tableData.Merges, settings.HideGridLines);
                AddTableText(sketch, tg, tableData, settings, x0, y0, colW, rowH, tableTextStyle);
            }
            finally
            {
                sketch.ExitEdit();
            }

            // Reached only when drawing succeeded; bounds are stored in sketch centimetres, not
            // millimetres.
            SaveTableBounds(sketch, x0, y0, totalWcm, totalHcm);

            // The returned edges are converted back to millimetres from the same x0, y0 and totals
            // that were stored on the sketch.
            return new TableBuildResult
            {
                LeftMm = x0 * SketchCmToMm,
                RightMm = (x0 + totalWcm) * SketchCmToMm,
                BottomMm = y0 * SketchCmToMm,
                TopMm = (y0 + totalHcm) * SketchCmToMm
            };
        }

        /// <summary>
        /// Makes at most two attempts. The first stops any active command and activates the sheet.
        /// If Add throws, the second also exits edit mode on every sketch of the sheet and updates
        /// the document. A second failure is rethrown as InvalidOperationException that wraps the
        /// original exception.
        /// </summary>
        private static DrawingSketch CreateSketchSafely(Application app, DrawingDocument document, Sheet sheet)
        {
            try
            {
                TryStopActiveCommand(app);
                TryActivateSheet(sheet);
                return sheet.Sketches.Add();
            }
            catch
            {
            }

            try
            {
                ExitAllSheetSketches(sheet);
                TryStopActiveCommand(app);
                TryActivateSheet(sheet);
                TryInvokeDocumentUpdate(document);
                return sheet.Sketches.Add();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(
                    "Не удалось создать эскиз таблицы на листе. Закрой редактирование эскиза или таблицы и повтори попытку.",
                    ex);
            }
        }

        // ---------------------------------------------------------------
        //  Построение сетки
        // ---------------------------------------------------------------
        private static void DrawGrid(
            DrawingSketch sketch,
            TransientGeometry tg,
            double x0,
            double y0,
            List<double> colW,
            List<double> rowH,
            List<MergeCell> merges,
            bool hideGridLines)
        {
            // Vertical boundaries run from 0 to colW.Count inclusive, with one segment per row so
            // that single segments inside merges can be skipped. For example, 3 columns and 2 rows
            // give 4 × 2 = 8 segments before hiding.
            double curX = x0;
            for (int c = 0; c <= colW.Count; c++)
            {
                double curY = y0;
                for (int r = 0; r < rowH.Count; r++)
                {
                    if (!IsVerticalHidden(c, r, merges))
                    {
                        object line = sketch.SketchLines.AddByTwoPoints(
                            tg.CreatePoint2d(curX, curY),
                            tg.CreatePoint2d(curX, curY + rowH[r]));
                        // With hideGridLines the segments become construction geometry rather than
                        // being left out.
                        SetConstruction(line, hideGridLines);
                    }
                    curY += rowH[r];
                }
                // The last boundary is the right edge, so there is no column width left to add
                // after it.
                if (c < colW.Count)
                    curX += colW[c];
            }

            // Horizontal boundaries mirror the vertical pass: rowH.Count + 1 lines, each drawn as
            // one segment per column.
            double lineY = y0;
            for (int r = 0; r <= rowH.Count; r++)
            {
                double segmentX = x0;
                for (int c = 0; c < colW.Count; c++)
                {
                    if (!IsHorizontalHidden(r, c, merges))
                    {
                        object line = sketch.SketchLines.AddByTwoPoints(
                            tg.CreatePoint2d(segmentX, lineY),
                            tg.CreatePoint2d(segmentX + colW[c], lineY));
                        SetConstruction(line, hideGridLines);
                    }
                    segmentX += colW[c];
                }
                if (r < rowH.Count)
                    lineY += rowH[r];
            }
        }

        private static void AddTableText(
            DrawingSketch sketch,
            TransientGeometry tg,
            ExcelTableData tableData,
            TableTemplate settings,
            double x0,
            double y0,
            List<double> colW,
            List<double> rowH,
            TextStyle textStyle)
        {
            // Counts come from RangeInfo, so Values must be at least rows × cols and the width and
            // height lists must match these counts.
            int rows = tableData.RangeInfo.RowCount;
            int cols = tableData.RangeInfo.ColCount;
            int headerRowCount = GetHeaderRowCount(tableData.Merges, rows);

            for (int r = 0; r < rows; r++)
            {
                // Header rows are the highest row indices, drawn at the top. Example: 6 rows with
                // headerRowCount 2 centres rows 4 and 5 whatever their column alignment.
                bool forceCenter = headerRowCount > 0 && r >= rows - headerRowCount;
                for (int c = 0; c < cols; c++)
                {
                    // Null or blank cells get no text box; this also applies to the starting cell
                    // of a merge.
                    string cellText = tableData.Values[r, c] ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(cellText))
                        continue;

                    // The starting cell of a merge gets one box sized to the merge's full span of
                    // columns and rows.
                    MergeCell merge = FindMergeStartingAt(tableData.Merges, r, c);
                    if (merge != null)
                    {
                        AddSketchText(sketch, tg,
                            GetColLeft(x0, colW, c),
                            GetRowBottom(y0, rowH, r),
                            GetColsWidth(colW, c, merge.ColSpan),
                            GetRowsHeight(rowH, r, merge.RowSpan),
                            cellText,
                            settings,
                            c,
                            forceCenter,
                            textStyle);
                    }
                    else if (!IsCoveredByMerge(tableData.Merges, r, c))
                    {
                        AddSketchText(sketch, tg,
                            GetColLeft(x0, colW, c),
                            GetRowBottom(y0, rowH, r),
                            colW[c],
                            rowH[r],
                            cellText,
                            settings,
                            c,
                            forceCenter,
                            textStyle);
                    }
                }
            }
        }

        private static void AddSketchText(
            DrawingSketch sketch,
            TransientGeometry tg,
            double xLeft,
            double yBottom,
            double width,
            double height,
            string text,
            TableTemplate settings,
            int columnIndex,
            bool forceCenter,
            TextStyle textStyle)
        {
            HorizontalTextAlignmentEnum hAlign = forceCenter
                ? HorizontalTextAlignmentEnum.kAlignTextCenter
                : GetHorizontalAlignment(settings, columnIndex);

            // The inset is 6% of the width capped at 0.15 cm and 12% of the height capped at 0.08
            // cm. Example: width 2 cm gives 0.12, width 5 cm gives 0.15, height 0.5 cm gives 0.06.
            double pad = Math.Min(width * 0.06, 0.15);
            double padY = Math.Min(height * 0.12, 0.08);

            // p1 is the top-left corner and p2 the bottom-right corner of the inset rectangle.
            Point2d p1 = tg.CreatePoint2d(xLeft + pad, yBottom + height - padY);
            Point2d p2 = tg.CreatePoint2d(xLeft + width - pad, yBottom + padY);

            // Invariant culture keeps '.' as the decimal separator in the markup. Example:
            // TextHeight 3.5 mm becomes "0.35".
            double fontSizeCm = settings.TextHeight * MmToSketchCm;
            string fontHeight = fontSizeCm.ToString(CultureInfo.InvariantCulture);
            string formatted = "<StyleOverride Font='" + settings.FontName +
                               "' FontSize='" + fontHeight +
                               "' Bold='False' Italic='False'>" + EscapeXml(text) + "</StyleOverride>";

            object textBoxes = null;
            object textBox = null;
            try
            {
                // TextBoxes and AddByRectangle are reached by late binding through InvokeMember
                // rather than through typed members.
                textBoxes = sketch.GetType().InvokeMember(
                    "TextBoxes",
                    BindingFlags.GetProperty,
                    null,
                    sketch,
                    null);

                if (textStyle == null)
                {
                    // Type.Missing leaves the optional style argument unspecified when no table
                    // style could be obtained.
                    textBox = textBoxes.GetType().InvokeMember(
                        "AddByRectangle",
                        BindingFlags.InvokeMethod,
                        null,
                        textBoxes,
                        new object[] { p1, p2, text, Type.Missing });
                }
                else
                {
                    textBox = textBoxes.GetType().InvokeMember(
                        "AddByRectangle",
                        BindingFlags.InvokeMethod,
                        null,
                        textBoxes,
                        new object[] { p1, p2, text, textStyle });
                }

                // After the formatted text is applied, each property is set on its own;
                // TrySetProperty ignores failures, so a property the box rejects does not stop the
                // rest.
                TrySetFormattedText(textBox, formatted, fontHeight, text);
                if (textStyle != null)
                    TrySetProperty(textBox, "Style", textStyle);
                TrySetProperty(textBox, "Bold", false);
                TrySetProperty(textBox, "Italic", false);
                TrySetProperty(textBox, "HorizontalJustification", hAlign);
                TrySetProperty(textBox, "VerticalJustification", VerticalTextAlignmentEnum.kAlignTextMiddle);
                TrySetProperty(textBox, "ShowBoundaries", false);
                TrySetProperty(textBox, "SingleLineText", false);
            }
            finally
            {
                // The finally block releases the COM wrappers obtained here on both the success
                // and exception paths.
                if (textBoxes != null && Marshal.IsComObject(textBoxes))
                    Marshal.FinalReleaseComObject(textBoxes);
                if (textBox != null && Marshal.IsComObject(textBox))
                    Marshal.FinalReleaseComObject(textBox);
            }
        }

        /// <summary>
        /// Works in three tiers, each tried only if the one before threw: full markup with font
        /// name and size, then markup with size only, then the plain Text property.
        /// </summary>
        private static void TrySetFormattedText(object textBox, string formatted, string fontHeight, string plainText)
        {
            try
            {
                textBox.GetType().InvokeMember("FormattedText", BindingFlags.SetProperty, null, textBox, new object[] { formatted });
                return;
            }
            catch
            {
            }

            try
            {
                string fallback = "<StyleOverride FontSize='" + fontHeight + "' Bold='False' Italic='False'>" + EscapeXml(plainText) + "</StyleOverride>";
                textBox.GetType().InvokeMember("FormattedText", BindingFlags.SetProperty, null, textBox, new object[] { fallback });
                return;
            }
            catch
            {
            }

            TrySetProperty(textBox, "Text", plainText);
        }

        /// <summary>
        /// Sets a property by name through late binding and discards any exception.
        /// </summary>
        private static void TrySetProperty(object target, string propertyName, object value)
        {
            try
            {
                target.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, target, new object[] { value });
            }
            catch
            {
            }
        }

        // ---------------------------------------------------------------
        //  Расчёт размеров столбцов/строк (мм)
        // ---------------------------------------------------------------
        private static bool IsCoveredByMerge(List<MergeCell> merges, int row, int col)
        {
            // Returns true for any cell inside a merge's rectangle except its starting cell (Row,
            // Col). Example: a merge at 0,0 spanning 2 × 2 covers (0,1), (1,0) and (1,1) but not
            // (0,0).
            foreach (MergeCell m in merges)
            {
                if (row >= m.Row && row < m.Row + m.RowSpan &&
                    col >= m.Col && col < m.Col + m.ColSpan)
                {
                    if (row != m.Row || col != m.Col)
                        return true;
                }
            }
            return false;
        }

        private static List<double> BuildEffectiveColumnWidths(ExcelTableData tableData, TableTemplate settings, int columnCount)
        {
            // Template widths are copied, then padded with DefaultColumnWidth or trimmed to the
            // column count.
            var result = new List<double>(settings.ColumnWidths);
            SyncListSize(result, columnCount, settings.DefaultColumnWidth);

            // Proportional scaling applies only when auto-fit is on and the target width is
            // positive; otherwise the template widths are used.
            if (!settings.AutoFitTableWidth || settings.TargetTableWidth <= 0.0)
                return result;

            // Missing source widths default to 1.0, so unknown columns share the width equally.
            var source = new List<double>(tableData.SourceColumnWidths ?? new List<double>());
            SyncListSize(source, columnCount, 1.0);

            double sourceSum = 0.0;
            // Each width is clamped to at least 0.0001 in the sum, while the numerator below uses
            // the raw width.
            foreach (double v in source)
                sourceSum += Math.Max(0.0001, v);

            if (sourceSum <= 0.0001)
                return result;

            // Each column gets its share of the target width. Example: target 180 mm with sources
            // 10, 20 and 30 gives 30, 60 and 90 mm.
            var scaled = new List<double>(columnCount);
            for (int i = 0; i < columnCount; i++)
                scaled.Add(settings.TargetTableWidth * (source[i] / sourceSum));

            return scaled;
        }

        private static List<double> BuildEffectiveRowHeights(ExcelTableData tableData, TableTemplate settings, int rowCount)
        {
            if (!settings.AutoRowHeights)
            {
                // Without auto heights the template heights are used, padded with DefaultRowHeight
                // or trimmed to the row count.
                var manual = new List<double>(settings.RowHeights);
                SyncListSize(manual, rowCount, settings.DefaultRowHeight);
                return manual;
            }

            var result = new List<double>(rowCount);
            // Rows without a line count are treated as single-line; extra counts beyond rowCount
            // are ignored by the loop.
            var lineCounts = new List<int>(tableData.RowLineCounts ?? new List<int>());
            while (lineCounts.Count < rowCount)
                lineCounts.Add(1);

            for (int r = 0; r < rowCount; r++)
            {
                // Counts of 1 or less, including zero and negative values, use the one-line
                // height; 4 or more use the four-line height.
                switch (Math.Max(1, lineCounts[r]))
                {
                    case 1:
                        result.Add(settings.OneLineRowHeight);
                        break;
                    case 2:
                        result.Add(settings.TwoLineRowHeight);
                        break;
                    case 3:
                        result.Add(settings.ThreeLineRowHeight);
                        break;
                    default:
                        result.Add(settings.FourLineRowHeight);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless construction is requested; if the property cannot be set, the line
        /// stays as normal geometry.
        /// </summary>
        private static void SetConstruction(object sketchEntity, bool makeConstruction)
        {
            if (!makeConstruction || sketchEntity == null)
                return;

            try
            {
                sketchEntity.GetType().InvokeMember(
                    "Construction",
                    BindingFlags.SetProperty,
                    null,
                    sketchEntity,
                    new object[] { true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reuses or creates one document-wide text style under a fixed name and reapplies the
        /// template's font, size and plain weight on every build, so the shared style reflects the
        /// most recent template.
        /// </summary>
        private static TextStyle GetOrCreateTableTextStyle(DrawingDocument drawDoc, TableTemplate settings)
        {
            TextStyle style = null;
            try
            {
                // The indexer throws when no style has that name, which is treated here as not
                // found.
                style = drawDoc.StylesManager.TextStyles["__AUTO_TABLE_TEXT_REGULAR__"];
            }
            catch
            {
                style = null;
            }

            if (style == null)
            {
                try
                {
                    // A new style is copied from the active standard's sketch text style under the
                    // fixed name.
                    style = (TextStyle)drawDoc.StylesManager.ActiveStandardStyle.ActiveObjectDefaults.SketchTextStyle
                        .Copy("__AUTO_TABLE_TEXT_REGULAR__");
                }
                catch
                {
                    // If the copy fails, null is returned and text boxes are created without a
                    // style argument.
                    return null;
                }
            }

            // Each property is set in its own try block, so one rejected value does not skip the
            // others.
            try
            {
                style.Font = settings.FontName;
            }
            catch
            {
            }

            try
            {
                style.FontSize = settings.TextHeight * MmToSketchCm;
            }
            catch
            {
            }

            try
            {
                style.Italic = false;
            }
            catch
            {
            }

            try
            {
                style.Bold = false;
            }
            catch
            {
            }

            try
            {
                style.VerticalJustification = VerticalTextAlignmentEnum.kAlignTextMiddle;
            }
            catch
            {
            }

            return style;
        }

        /// <summary>
        /// Returns the first merge whose starting cell is exactly (row, col), or null.
        /// </summary>
        private static MergeCell FindMergeStartingAt(List<MergeCell> merges, int row, int col)
        {
            foreach (MergeCell m in merges)
            {
                if (m.Row == row && m.Col == col)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Boundary c is hidden in row r only when it lies strictly inside a merge's column span,
        /// so the merge's own left and right edges are still drawn. Example: Col 1 with ColSpan 3
        /// hides boundaries 2 and 3.
        /// </summary>
        private static bool IsVerticalHidden(int c, int r, List<MergeCell> merges)
        {
            foreach (MergeCell m in merges)
            {
                if (r >= m.Row && r < m.Row + m.RowSpan &&
                    c > m.Col && c < m.Col + m.ColSpan)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same rule for rows: boundary r is hidden only strictly between a merge's first row
        /// and Row + RowSpan, within its columns.
        /// </summary>
        private static bool IsHorizontalHidden(int r, int c, List<MergeCell> merges)
        {
            foreach (MergeCell m in merges)
            {
                if (c >= m.Col && c < m.Col + m.ColSpan &&
                    r > m.Row && r < m.Row + m.RowSpan)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only sketches that carry the name prefix and have readable stored bounds that overlap
        /// the new rectangle are removed. Matches are collected first so that the Sketches
        /// collection is not changed while it is being enumerated.
        /// </summary>
        private static void DeleteOverlappingTables(Sheet sheet, double x0, double y0, double width, double height)
        {
            var existing = new List<DrawingSketch>();
            foreach (DrawingSketch sk in sheet.Sketches)
            {
                if (!sk.Name.StartsWith("PICASSO_TABLE_", StringComparison.OrdinalIgnoreCase))
                    continue;

                double otherX;
                double otherY;
                double otherW;
                double otherH;
                if (TryReadBounds(sk, out otherX, out otherY, out otherW, out otherH) &&
                    RectanglesIntersect(otherX, otherY, otherW, otherH, x0, y0, width, height))
                {
                    existing.Add(sk);
                }
            }

            foreach (DrawingSketch sk in existing)
            {
                // Leaves edit mode first, ignoring errors, before deleting.
                try { sk.ExitEdit(); } catch { }
                sk.Delete();
            }
        }

        /// <summary>
        /// Exits edit mode on every sketch of the sheet, ignoring individual failures; it is used
        /// only on the retry path.
        /// </summary>
        private static void ExitAllSheetSketches(Sheet sheet)
        {
            foreach (DrawingSketch sketch in sheet.Sketches)
            {
                try { sketch.ExitEdit(); } catch { }
            }
        }

        private static void TryStopActiveCommand(Application app)
        {
            try { app.CommandManager.StopActiveCommand(); } catch { }
        }

        private static void TryActivateSheet(Sheet sheet)
        {
            try { sheet.Activate(); } catch { }
        }

        /// <summary>
        /// Tries Update2(true) first and falls back to Update; both failures are ignored.
        /// </summary>
        private static void TryInvokeDocumentUpdate(DrawingDocument document)
        {
            try { document.Update2(true); }
            catch
            {
                try { document.Update(); } catch { }
            }
        }

        /// <summary>
        /// Picks the smallest free index, compared case-insensitively. Example: with
        /// PICASSO_TABLE_1 and PICASSO_TABLE_3 present, it returns PICASSO_TABLE_2.
        /// </summary>
        private static string MakeUniqueSketchName(Sheet sheet)
        {
            int index = 1;
            while (true)
            {
                string candidate = $"PICASSO_TABLE_{index}";
                bool used = false;
                foreach (DrawingSketch sketch in sheet.Sketches)
                {
                    if (string.Equals(sketch.Name, candidate, StringComparison.OrdinalIgnoreCase))
                    {
                        used = true;
                        break;
                    }
                }
                if (!used)
                    return candidate;
                index++;
            }
        }

        /// <summary>
        /// Reuses the attribute set if present; each key is deleted before it is added, so exactly
        /// one value per key remains and it holds the new bounds.
        /// </summary>
        private static void SaveTableBounds(DrawingSketch sketch, double x0, double y0, double w, double h)
        {
            AttributeSets sets = sketch.AttributeSets;
            AttributeSet set = sets.get_NameIsUsed(TableAttrSet)
                ? sets[TableAttrSet]
                : sets.Add(TableAttrSet, false);

            DeleteAttributeIfExists(set, TableAttrX0);
            DeleteAttributeIfExists(set, TableAttrY0);
            DeleteAttributeIfExists(set, TableAttrW);
            DeleteAttributeIfExists(set, TableAttrH);

            set.Add(TableAttrX0, ValueTypeEnum.kDoubleType, x0);
            set.Add(TableAttrY0, ValueTypeEnum.kDoubleType, y0);
            set.Add(TableAttrW, ValueTypeEnum.kDoubleType, w);
            set.Add(TableAttrH, ValueTypeEnum.kDoubleType, h);
        }

        /// <summary>
        /// Returns false when the set is absent or any value cannot be read; the out values are
        /// then not meaningful, and the sketch is kept by DeleteOverlappingTables.
        /// </summary>
        private static bool TryReadBounds(DrawingSketch sketch, out double x0, out double y0, out double w, out double h)
        {
            x0 = 0.0;
            y0 = 0.0;
            w = 0.0;
            h = 0.0;
            try
            {
                if (!sketch.AttributeSets.get_NameIsUsed(TableAttrSet))
                    return false;

                AttributeSet set = sketch.AttributeSets[TableAttrSet];
                x0 = ReadAttributeValue(set, TableAttrX0);
                y0 = ReadAttributeValue(set, TableAttrY0);
                w = ReadAttributeValue(set, TableAttrW);
                h = ReadAttributeValue(set, TableAttrH);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void DeleteAttributeIfExists(AttributeSet set, string name)
        {
            if (set.get_NameIsUsed(name))
                set[name].Delete();
        }

        private static double ReadAttributeValue(AttributeSet set, string name)
        {
            object attr = null;
            try
            {
                attr = set.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, set, new object[] { name });
                object v = attr.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, attr, null);
                return Convert.ToDouble(v);
            }
            finally
            {
                if (attr != null && Marshal.IsComObject(attr))
                    Marshal.FinalReleaseComObject(attr);
            }
        }

        /// <summary>
        /// Uses strict comparisons, so rectangles that only share an edge do not count as
        /// overlapping. Example: x1 0 with w1 5 and x2 5 gives right1 &lt;= left2, so the result is
        /// false.
        /// </summary>
        private static bool RectanglesIntersect(double x1, double y1, double w1, double h1, double x2, double y2, double w2, double h2)
        {
            double left1 = x1;
            double right1 = x1 + w1;
            double bottom1 = y1;
            double top1 = y1 + h1;
            double left2 = x2;
            double right2 = x2 + w2;
            double bottom2 = y2;
            double top2 = y2 + h2;
            return !(right1 <= left2 || right2 <= left1 || top1 <= bottom2 || top2 <= bottom1);
        }

        /// <summary>
        /// Pads with fillValue or removes trailing entries until the count matches.
        /// </summary>
        private static void SyncListSize(List<double> values, int targetCount, double fillValue)
        {
            while (values.Count < targetCount)
                values.Add(fillValue);
            while (values.Count > targetCount)
                values.RemoveAt(values.Count - 1);
        }

        /// <summary>
        /// Missing column alignments default to "center"; surplus entries are removed from the end.
        /// </summary>
        private static void SyncAlignmentListSize(List<string> values, int targetCount)
        {
            while (values.Count < targetCount)
                values.Add("center");
            while (values.Count > targetCount)
                values.RemoveAt(values.Count - 1);
        }

        /// <summary>
        /// Counts the run of consecutive merged rows ending at the table's top row. Example: in 5
        /// rows, merges over rows 2–3 and 4 give rows 2 to 4, so 3 header rows; with no merge in
        /// row 4 there are none.
        /// </summary>
        private static int GetHeaderRowCount(List<MergeCell> merges, int rowCount)
        {
            if (merges == null || merges.Count == 0)
                return 0;

            // lastMergedRow serves only to return early when every merge ends at or below row 0.
            int lastMergedRow = 0;
            foreach (MergeCell merge in merges)
                lastMergedRow = Math.Max(lastMergedRow, merge.Row + merge.RowSpan);

            if (lastMergedRow <= 0)
                return 0;

            bool[] occupied = new bool[rowCount];
            foreach (MergeCell merge in merges)
            {
                // Merge rows are clipped to the table; rows past the end or below zero are
                // ignored.
                for (int row = merge.Row; row < merge.Row + merge.RowSpan && row < occupied.Length; row++)
                {
                    if (row >= 0)
                        occupied[row] = true;
                }
            }

            int headerRows = 0;
            // Scans from the highest row index, which is drawn at the top, and stops at the first
            // row no merge touches.
            for (int row = occupied.Length - 1; row >= 0; row--)
            {
                if (!occupied[row])
                    break;
                headerRows++;
            }

            return headerRows;
        }

        /// <summary>
        /// Matching is trimmed and case-insensitive; a missing entry or any text other than left or
        /// right gives centre alignment.
        /// </summary>
        private static HorizontalTextAlignmentEnum GetHorizontalAlignment(TableTemplate settings, int columnIndex)
        {
            string value = null;
            if (settings.ColumnTextAlignments != null && columnIndex >= 0 && columnIndex < settings.ColumnTextAlignments.Count)
                value = settings.ColumnTextAlignments[columnIndex];

            switch ((value ?? "center").Trim().ToLowerInvariant())
            {
                case "left":
                    return HorizontalTextAlignmentEnum.kAlignTextLeft;
                case "right":
                    return HorizontalTextAlignmentEnum.kAlignTextRight;
                default:
                    return HorizontalTextAlignmentEnum.kAlignTextCenter;
            }
        }

        /// <summary>
        /// Prefix sum of the widths before colIndex; it is recomputed on each call.
        /// </summary>
        private static double GetColLeft(double x0, List<double> colW, int colIndex)
        {
            double x = x0;
            for (int c = 0; c < colIndex; c++)
                x += colW[c];
            return x;
        }

        private static double GetRowBottom(double y0, List<double> rowH, int rowIndex)
        {
            double y = y0;
            for (int r = 0; r < rowIndex; r++)
                y += rowH[r];
            return y;
        }

        /// <summary>
        /// The span must stay within the list, otherwise the indexer throws; the same holds for
        /// GetRowsHeight.
        /// </summary>
        private static double GetColsWidth(List<double> colW, int startCol, int colSpan)
        {
            double width = 0.0;
            for (int c = startCol; c < startCol + colSpan; c++)
                width += colW[c];
            return width;
        }

        private static double GetRowsHeight(List<double> rowH, int startRow, int rowSpan)
        {
            double height = 0.0;
            for (int r = startRow; r < startRow + rowSpan; r++)
                height += rowH[r];
            return height;
        }

        /// <summary>
        /// The ampersand is replaced first so that the entities added by the later replacements are
        /// not escaped again.
        /// </summary>
        private static string EscapeXml(string text)
        {
            if (text == null)
                return string.Empty;

            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;");
        }
    }
}
