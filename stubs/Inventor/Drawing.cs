// Stand-in for Inventor: drawing sheets, views, notes, sketches, attributes and text styles, all
// kept in the drawing's JSON file. Coordinates are sheet centimetres, as in Inventor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Inventor
{
    [DataContract]
    public sealed class Point2d
    {
        [DataMember(Name = "x", Order = 0)] public double X { get; set; }
        [DataMember(Name = "y", Order = 1)] public double Y { get; set; }
    }

    public sealed class Box2d
    {
        public Point2d MinPoint { get; internal set; }
    }

    public sealed class Sheets : ItemList<Sheet>
    {
        private readonly DocumentData _data;

        internal Sheets(DocumentData data)
        {
            _data = data;
        }

        internal override List<Sheet> List => _data.Sheets;
    }

    [DataContract]
    public sealed class Sheet
    {
        [DataMember(Name = "name", Order = 0)] internal string BaseName;
        [DataMember(Name = "width", Order = 1)] internal double WidthCm;
        [DataMember(Name = "height", Order = 2)] internal double HeightCm;
        [DataMember(Name = "views", Order = 3, EmitDefaultValue = false)] internal List<DrawingView> Views;
        [DataMember(Name = "generalNotes", Order = 4, EmitDefaultValue = false)] internal List<GeneralNote> Notes;
        [DataMember(Name = "leaderNotes", Order = 5, EmitDefaultValue = false)] internal List<LeaderNote> Leaders;
        [DataMember(Name = "sketches", Order = 6, EmitDefaultValue = false)] internal List<DrawingSketch> SketchList;

        internal DocumentData Data;

        /// <summary>Read as "Base:N", N being the sheet's position; set with or without that suffix.</summary>
        public string Name
        {
            get => BaseName + ":" + (Data.Sheets.IndexOf(this) + 1);
            set
            {
                string baseName = Regex.Replace(value ?? string.Empty, @":\d+$", string.Empty);
                if (string.IsNullOrWhiteSpace(baseName))
                {
                    throw new ArgumentException("A sheet name cannot be empty.");
                }

                if (Data.Sheets.Any(s => s != this && s.BaseName == baseName))
                {
                    throw new ArgumentException("A sheet named " + baseName + " already exists.");
                }

                BaseName = baseName;
            }
        }

        public double Width => WidthCm;
        public double Height => HeightCm;
        public DrawingViews DrawingViews => new DrawingViews(Views);
        public DrawingNotes DrawingNotes => new DrawingNotes(this);
        public DrawingSketches Sketches => new DrawingSketches(SketchList);

        public void Activate() => Data.ActiveSheet = Data.Sheets.IndexOf(this) + 1;

        public void Update()
        {
        }

        internal void Bind(DocumentData data)
        {
            Data = data;
            Views = Views ?? new List<DrawingView>();
            Notes = Notes ?? new List<GeneralNote>();
            Leaders = Leaders ?? new List<LeaderNote>();
            SketchList = SketchList ?? new List<DrawingSketch>();
            Views.ForEach(v => v.Sheet = this);
            SketchList.ForEach(s => s.Bind(SketchList));
        }
    }

    public sealed class DrawingViews : ItemList<DrawingView>
    {
        private readonly List<DrawingView> _views;

        internal DrawingViews(List<DrawingView> views)
        {
            _views = views;
        }

        internal override List<DrawingView> List => _views;
    }

    [DataContract]
    public sealed class DrawingView
    {
        [DataMember(Name = "name", Order = 0)] public string Name { get; set; }
        [DataMember(Name = "label", Order = 1, EmitDefaultValue = false)] internal string LabelText;
        [DataMember(Name = "file", Order = 2, EmitDefaultValue = false)] internal string ReferencedFile;
        [DataMember(Name = "modelState", Order = 3, EmitDefaultValue = false)] internal string ModelState;

        internal Sheet Sheet;

        public DrawingViewLabel Label => new DrawingViewLabel(this);

        public string ActiveModelState => ModelState ?? string.Empty;

        /// <summary>The part or assembly file the view shows, relative to the drawing's folder.</summary>
        public DocumentDescriptor ReferencedDocumentDescriptor => string.IsNullOrEmpty(ReferencedFile)
            ? null
            : new DocumentDescriptor(Sheet.Data.Document, ReferencedFile);

        public void SetActiveModelState(string modelState, bool keepDefaultModelStateForNewViews = true, bool propagateToAssociatedViews = true)
        {
            ModelState = modelState;
        }
    }

    public sealed class DrawingViewLabel
    {
        private readonly DrawingView _view;

        internal DrawingViewLabel(DrawingView view)
        {
            _view = view;
        }

        public string Text
        {
            get => _view.LabelText ?? string.Empty;
            set => _view.LabelText = value;
        }

        public string FormattedText
        {
            get => WebUtility.HtmlEncode(Text);
            set => Text = TextBox.StripMarkup(value);
        }
    }

    public sealed class DocumentDescriptor
    {
        private readonly Document _owner;
        private readonly string _file;

        internal DocumentDescriptor(Document owner, string file)
        {
            _owner = owner;
            _file = file;
        }

        public Document ReferencedDocument => _owner.Application.Documents.Open(
            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_owner.FullFileName) ?? string.Empty, _file));
    }

    public sealed class DrawingNotes
    {
        private readonly Sheet _sheet;

        internal DrawingNotes(Sheet sheet)
        {
            _sheet = sheet;
        }

        public GeneralNotes GeneralNotes => new GeneralNotes(_sheet.Notes);
        public LeaderNotes LeaderNotes => new LeaderNotes(_sheet.Leaders);
    }

    public sealed class GeneralNotes : ItemList<GeneralNote>
    {
        private readonly List<GeneralNote> _notes;

        internal GeneralNotes(List<GeneralNote> notes)
        {
            _notes = notes;
        }

        internal override List<GeneralNote> List => _notes;

        public GeneralNote AddFitted(Point2d position, string formattedText, object textStyle = null)
        {
            var note = new GeneralNote { Position = position, FormattedText = formattedText };
            _notes.Add(note);
            return note;
        }
    }

    [DataContract]
    public sealed class GeneralNote
    {
        [DataMember(Name = "text", Order = 0)] public string Text { get; set; } = string.Empty;
        [DataMember(Name = "position", Order = 1)] public Point2d Position { get; set; } = new Point2d();
        [DataMember(Name = "hAlign", Order = 2, EmitDefaultValue = false)] public HorizontalTextAlignmentEnum HorizontalJustification { get; set; }
        [DataMember(Name = "vAlign", Order = 3, EmitDefaultValue = false)] public VerticalTextAlignmentEnum VerticalJustification { get; set; }

        public string FormattedText
        {
            get => WebUtility.HtmlEncode(Text);
            set => Text = TextBox.StripMarkup(value);
        }

        /// <summary>The text's extent below its position: 0.35 cm a line.</summary>
        public Box2d RangeBox
        {
            get
            {
                double height = (Text ?? string.Empty).Split('\n').Length * 0.35;
                return new Box2d { MinPoint = new Point2d { X = Position.X, Y = Position.Y - height } };
            }
        }
    }

    public sealed class LeaderNotes : ItemList<LeaderNote>
    {
        private readonly List<LeaderNote> _notes;

        internal LeaderNotes(List<LeaderNote> notes)
        {
            _notes = notes;
        }

        internal override List<LeaderNote> List => _notes;
    }

    [DataContract]
    public sealed class LeaderNote
    {
        [DataMember(Name = "text", Order = 0)] public string Text { get; set; } = string.Empty;
    }

    public sealed class DrawingSketches : ItemList<DrawingSketch>
    {
        private readonly List<DrawingSketch> _sketches;

        internal DrawingSketches(List<DrawingSketch> sketches)
        {
            _sketches = sketches;
        }

        internal override List<DrawingSketch> List => _sketches;

        public DrawingSketch Add()
        {
            var sketch = new DrawingSketch { Name = "Эскиз" + (_sketches.Count + 1) };
            _sketches.Add(sketch);
            sketch.Bind(_sketches);
            return sketch;
        }
    }

    [DataContract]
    public sealed class DrawingSketch
    {
        [DataMember(Name = "name", Order = 0)] public string Name { get; set; }
        [DataMember(Name = "lines", Order = 1, EmitDefaultValue = false)] internal List<SketchLine> Lines;
        [DataMember(Name = "texts", Order = 2, EmitDefaultValue = false)] internal List<TextBox> Texts;
        [DataMember(Name = "attributeSets", Order = 3, EmitDefaultValue = false)] internal List<AttributeSet> Sets;

        private List<DrawingSketch> _owner;

        public SketchLines SketchLines => new SketchLines(Lines);
        public TextBoxes TextBoxes => new TextBoxes(Texts);
        public AttributeSets AttributeSets => new AttributeSets(Sets);

        public void Edit()
        {
        }

        public void ExitEdit()
        {
        }

        public void Delete() => _owner.Remove(this);

        internal void Bind(List<DrawingSketch> owner)
        {
            _owner = owner;
            Lines = Lines ?? new List<SketchLine>();
            Texts = Texts ?? new List<TextBox>();
            Sets = Sets ?? new List<AttributeSet>();
            Sets.ForEach(s => s.Bind(Sets));
        }
    }

    public sealed class SketchLines : ItemList<SketchLine>
    {
        private readonly List<SketchLine> _lines;

        internal SketchLines(List<SketchLine> lines)
        {
            _lines = lines;
        }

        internal override List<SketchLine> List => _lines;

        public SketchLine AddByTwoPoints(Point2d startPoint, Point2d endPoint)
        {
            var line = new SketchLine { StartPoint = startPoint, EndPoint = endPoint };
            _lines.Add(line);
            return line;
        }
    }

    [DataContract]
    public sealed class SketchLine
    {
        [DataMember(Name = "start", Order = 0)] public Point2d StartPoint { get; set; }
        [DataMember(Name = "end", Order = 1)] public Point2d EndPoint { get; set; }
        [DataMember(Name = "construction", Order = 2, EmitDefaultValue = false)] public bool Construction { get; set; }
    }

    public sealed class TextBoxes : ItemList<TextBox>
    {
        private readonly List<TextBox> _texts;

        internal TextBoxes(List<TextBox> texts)
        {
            _texts = texts;
        }

        internal override List<TextBox> List => _texts;

        public TextBox AddByRectangle(Point2d corner, Point2d oppositeCorner, string text, object style = null)
        {
            var textBox = new TextBox { Corner = corner, OppositeCorner = oppositeCorner, Text = text, Style = style as TextStyle };
            _texts.Add(textBox);
            return textBox;
        }
    }

    [DataContract]
    public sealed class TextBox
    {
        [DataMember(Name = "text", Order = 0)] public string Text { get; set; } = string.Empty;
        [DataMember(Name = "corner", Order = 1)] internal Point2d Corner;
        [DataMember(Name = "oppositeCorner", Order = 2)] internal Point2d OppositeCorner;
        [DataMember(Name = "style", Order = 3, EmitDefaultValue = false)] internal string StyleName;
        [DataMember(Name = "formattedText", Order = 4, EmitDefaultValue = false)] private string _formattedText;
        [DataMember(Name = "hAlign", Order = 5, EmitDefaultValue = false)] public HorizontalTextAlignmentEnum HorizontalJustification { get; set; }
        [DataMember(Name = "vAlign", Order = 6, EmitDefaultValue = false)] public VerticalTextAlignmentEnum VerticalJustification { get; set; }

        private TextStyle _style;

        /// <summary>Markup as Inventor keeps it; Text is the same without the tags.</summary>
        public string FormattedText
        {
            get => _formattedText ?? WebUtility.HtmlEncode(Text);
            set
            {
                _formattedText = value;
                Text = StripMarkup(value);
            }
        }

        public TextStyle Style
        {
            get => _style;
            set
            {
                _style = value;
                StyleName = value?.Name;
            }
        }

        internal static string StripMarkup(string formatted) =>
            WebUtility.HtmlDecode(Regex.Replace(formatted ?? string.Empty, "<[^>]*>", string.Empty));
    }

    public sealed class AttributeSets : ItemList<AttributeSet>
    {
        private readonly List<AttributeSet> _sets;

        internal AttributeSets(List<AttributeSet> sets)
        {
            _sets = sets;
        }

        internal override List<AttributeSet> List => _sets;

        public bool get_NameIsUsed(string name) => _sets.Exists(s => s.Name == name);

        public AttributeSet this[string name] =>
            _sets.Find(s => s.Name == name) ?? throw new ArgumentException("No attribute set named " + name);

        public AttributeSet Add(string name, bool copyWithOwner = false)
        {
            if (get_NameIsUsed(name))
            {
                throw new ArgumentException("An attribute set named " + name + " already exists.");
            }

            var set = new AttributeSet { Name = name };
            _sets.Add(set);
            set.Bind(_sets);
            return set;
        }
    }

    [DataContract]
    public sealed class AttributeSet
    {
        [DataMember(Name = "name", Order = 0)] public string Name { get; internal set; }
        [DataMember(Name = "attributes", Order = 1)] internal List<Attribute> Attributes;

        internal void Bind(List<AttributeSet> owner)
        {
            Attributes = Attributes ?? new List<Attribute>();
            Attributes.ForEach(a => a.Owner = Attributes);
        }

        public bool get_NameIsUsed(string name) => Attributes.Exists(a => a.Name == name);

        public Attribute this[string name] =>
            Attributes.Find(a => a.Name == name) ?? throw new ArgumentException("No attribute named " + name);

        public Attribute Add(string attributeName, ValueTypeEnum valueType, object value)
        {
            if (get_NameIsUsed(attributeName))
            {
                throw new ArgumentException("An attribute named " + attributeName + " already exists.");
            }

            var attribute = new Attribute { Name = attributeName, Number = Convert.ToDouble(value), Owner = Attributes };
            Attributes.Add(attribute);
            return attribute;
        }
    }

    [DataContract]
    public sealed class Attribute
    {
        [DataMember(Name = "name", Order = 0)] public string Name { get; internal set; }
        [DataMember(Name = "value", Order = 1)] internal double Number;

        internal List<Attribute> Owner;

        public object Value
        {
            get => Number;
            set => Number = Convert.ToDouble(value);
        }

        public void Delete() => Owner.Remove(this);
    }

    public sealed class StylesManager
    {
        private readonly DocumentData _data;

        internal StylesManager(DocumentData data)
        {
            _data = data;
        }

        public TextStyles TextStyles => new TextStyles(_data);

        /// <summary>The drawing's first text style is the default for sketch text.</summary>
        public DrawingStandardStyle ActiveStandardStyle => new DrawingStandardStyle(_data.TextStyles[0]);
    }

    public sealed class DrawingStandardStyle
    {
        internal DrawingStandardStyle(TextStyle sketchTextStyle)
        {
            ActiveObjectDefaults = new ObjectDefaultsStyle(sketchTextStyle);
        }

        public ObjectDefaultsStyle ActiveObjectDefaults { get; }
    }

    public sealed class ObjectDefaultsStyle
    {
        internal ObjectDefaultsStyle(TextStyle sketchTextStyle)
        {
            SketchTextStyle = sketchTextStyle;
        }

        public TextStyle SketchTextStyle { get; }
    }

    public sealed class TextStyles : ItemList<TextStyle>
    {
        private readonly DocumentData _data;

        internal TextStyles(DocumentData data)
        {
            _data = data;
        }

        internal override List<TextStyle> List => _data.TextStyles;

        public TextStyle this[string name] =>
            _data.TextStyles.Find(s => s.Name == name) ?? throw new ArgumentException("No text style named " + name);
    }

    [DataContract]
    public sealed class TextStyle
    {
        [DataMember(Name = "name", Order = 0)] public string Name { get; internal set; }
        [DataMember(Name = "font", Order = 1)] public string Font { get; set; }
        [DataMember(Name = "fontSize", Order = 2)] public double FontSize { get; set; }
        [DataMember(Name = "bold", Order = 3, EmitDefaultValue = false)] public bool Bold { get; set; }
        [DataMember(Name = "italic", Order = 4, EmitDefaultValue = false)] public bool Italic { get; set; }
        [DataMember(Name = "vAlign", Order = 5, EmitDefaultValue = false)] public VerticalTextAlignmentEnum VerticalJustification { get; set; }

        internal DocumentData Data;

        public TextStyle Copy(string newName)
        {
            if (Data.TextStyles.Exists(s => s.Name == newName))
            {
                throw new ArgumentException("A text style named " + newName + " already exists.");
            }

            TextStyle copy = DocumentData.FromJson<TextStyle>(DocumentData.ToJson(this));
            copy.Name = newName;
            copy.Data = Data;
            Data.TextStyles.Add(copy);
            return copy;
        }
    }
}
