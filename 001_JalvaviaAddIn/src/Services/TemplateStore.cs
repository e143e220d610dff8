/*
 * Loads and saves lists of TableTemplate as UTF-8 JSON through DataContractJsonSerializer, builds
 * a template with default values and deep-copies a template's lists. Load and Save are symmetric:
 * what Save writes, Load reads back as a List<TableTemplate>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Jalvavia.AddIn.Models;

namespace Jalvavia.AddIn.Services
{
    public sealed class TemplateStore
    {
        /// <summary>
        /// A missing file or a whitespace-only file gives an empty list; malformed JSON throws from
        /// the serializer.
        /// </summary>
        public List<TableTemplate> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new List<TableTemplate>();
            }

            string json = File.ReadAllText(path, Encoding.UTF8);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<TableTemplate>();
            }

            // The text is turned back into bytes because the serializer reads from a stream.
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            using (var ms = new MemoryStream(bytes))
            {
                var serializer = CreateSerializer();
                var items = serializer.ReadObject(ms) as List<TableTemplate>;
                // A JSON null or a root of another type gives an empty list instead of null.
                return items ?? new List<TableTemplate>();
            }
        }

        /// <summary>
        /// Creates the target folder when needed and writes the whole list, overwriting any
        /// existing file; a null list is saved as an empty JSON array.
        /// </summary>
        public void Save(string path, List<TableTemplate> templates)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string json;
            using (var ms = new MemoryStream())
            {
                var serializer = CreateSerializer();
                serializer.WriteObject(ms, templates ?? new List<TableTemplate>());
                json = Encoding.UTF8.GetString(ms.ToArray());
            }

            File.WriteAllText(path, json, Encoding.UTF8);
        }

        /// <summary>
        /// Numeric values appear to be in drawing millimetres; the "AUTO" range and the empty file
        /// and sheet fields are left for later settings.
        /// </summary>
        public TableTemplate CreateDefault(string name)
        {
            return new TableTemplate
            {
                Name = name,
                ExcelFilePath = string.Empty,
                SheetName = string.Empty,
                RangeAddress = "AUTO",
                FontName = "Arial",
                TextHeight = 2.5,
                AnchorX = 100.0,
                AnchorY = 200.0,
                DefaultColumnWidth = 20.0,
                DefaultRowHeight = 6.0,
                TargetTableWidth = 180.0,
                OneLineRowHeight = 6.0,
                TwoLineRowHeight = 10.0,
                ThreeLineRowHeight = 14.0,
                FourLineRowHeight = 18.0
            };
        }

        /// <summary>
        /// Copies every field, giving the three lists new List instances so that editing the copy
        /// does not change the source. Each source list must be non-null, because the List copy
        /// constructor throws on null. A null newName keeps the source name.
        /// </summary>
        public TableTemplate Clone(TableTemplate source, string newName = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var copy = new TableTemplate
            {
                Name = newName ?? source.Name,
                ExcelFilePath = source.ExcelFilePath,
                SheetName = source.SheetName,
                RangeAddress = source.RangeAddress,
                FontName = source.FontName,
                TextHeight = source.TextHeight,
                AnchorX = source.AnchorX,
                AnchorY = source.AnchorY,
                DefaultColumnWidth = source.DefaultColumnWidth,
                DefaultRowHeight = source.DefaultRowHeight,
                ColumnWidths = new List<double>(source.ColumnWidths),
                RowHeights = new List<double>(source.RowHeights),
                ColumnTextAlignments = new List<string>(source.ColumnTextAlignments),
                AutoFitTableWidth = source.AutoFitTableWidth,
                TargetTableWidth = source.TargetTableWidth,
                AutoRowHeights = source.AutoRowHeights,
                OneLineRowHeight = source.OneLineRowHeight,
                TwoLineRowHeight = source.TwoLineRowHeight,
                ThreeLineRowHeight = source.ThreeLineRowHeight,
                FourLineRowHeight = source.FourLineRowHeight,
                HideGridLines = source.HideGridLines
            };

            return copy;
        }

        /// <summary>
        /// A new serializer on each call; it is bound to List&lt;TableTemplate&gt;, the root type
        /// Load and Save both use.
        /// </summary>
        private static DataContractJsonSerializer CreateSerializer()
        {
            return new DataContractJsonSerializer(typeof(List<TableTemplate>));
        }
    }
}
