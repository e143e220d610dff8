// Stand-in for Inventor: documents, model states and user parameters. A document is a JSON file
// written with DataContractJsonSerializer; "type" says whether it is a Drawing, a Part or an
// Assembly, e.g. {"type":"Part","modelStates":[{"name":"[Primary]","parameters":
// [{"name":"length","expression":"10 mm","units":"mm"}]}]}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Inventor
{
    /// <summary>
    /// Documents are read from and saved to JSON. Bind fills in missing lists, adds a default
    /// sheet, text style or [Primary] model state, and links each child back to its owner, so every
    /// load, paste, model-state copy and undo restore goes through it.
    /// </summary>
    [DataContract]
    public sealed class DocumentData
    {
        [DataMember(Name = "type", Order = 0)] internal string Type = "Drawing";
        [DataMember(Name = "activeSheet", Order = 1, EmitDefaultValue = false)] internal int ActiveSheet = 1;
        [DataMember(Name = "sheets", Order = 2, EmitDefaultValue = false)] internal List<Sheet> Sheets;
        [DataMember(Name = "textStyles", Order = 3, EmitDefaultValue = false)] internal List<TextStyle> TextStyles;
        [DataMember(Name = "activeModelState", Order = 4, EmitDefaultValue = false)] internal string ActiveModelState;
        [DataMember(Name = "modelStates", Order = 5, EmitDefaultValue = false)] internal List<ModelState> ModelStates;

        internal Document Document;

        internal string ToJson() => ToJson(this);

        internal static string ToJson<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static T FromJson<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        /// <summary>Fills what the file leaves out and links every part to its owner.</summary>
        internal void Bind(Document document)
        {
            Document = document;
            Sheets = Sheets ?? new List<Sheet>();
            TextStyles = TextStyles ?? new List<TextStyle>();
            ModelStates = ModelStates ?? new List<ModelState>();
            if (Type == "Drawing" && Sheets.Count == 0)
            {
                Sheets.Add(new Sheet { BaseName = "Лист", WidthCm = 42.0, HeightCm = 29.7 });
            }

            if (Type == "Drawing" && TextStyles.Count == 0)
            {
                TextStyles.Add(new TextStyle { Name = "Note Text (ISO)", Font = "Arial", FontSize = 0.35 });
            }

            if (Type != "Drawing" && ModelStates.Count == 0)
            {
                ModelStates.Add(new ModelState { Name = "[Primary]" });
            }

            Sheets.ForEach(sheet => sheet.Bind(this));
            TextStyles.ForEach(style => style.Data = this);
            ModelStates.ForEach(state => state.Bind(this));
        }

        internal void AddSheet(Sheet sheet)
        {
            Sheets.Add(sheet);
            sheet.Bind(this);
        }
    }

    public sealed class Documents
    {
        private readonly Application _application;
        private readonly Dictionary<string, Document> _open = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        internal Documents(Application application)
        {
            _application = application;
        }

        /// <summary>Opens a document file once; a second call returns the same document.</summary>
        public Document Open(string fullDocumentName)
        {
            string path = System.IO.Path.GetFullPath(fullDocumentName);
            if (_open.TryGetValue(path, out Document document))
            {
                return document;
            }

            DocumentData data = DocumentData.FromJson<DocumentData>(System.IO.File.ReadAllText(path, Encoding.UTF8));
            document = Document.Create(_application, data, path);
            _open[path] = document;
            return document;
        }

        /// <summary>A new, never saved drawing with one 42 x 29.7 cm sheet.</summary>
        public DrawingDocument Add() => (DrawingDocument)Document.Create(_application, new DocumentData(), string.Empty);
    }

    public abstract class Document
    {
        internal Document(Application application, DocumentData data, string fullFileName)
        {
            Application = application;
            FullFileName = fullFileName;
            Data = data;
            Data.Bind(this);
        }

        internal Application Application { get; }
        internal DocumentData Data { get; private set; }
        internal Stack<string> UndoSteps { get; } = new Stack<string>();

        public string FullFileName { get; set; }

        internal static Document Create(Application application, DocumentData data, string fullFileName)
        {
            switch (data.Type)
            {
                case "Drawing": return new DrawingDocument(application, data, fullFileName);
                case "Part": return new PartDocument(application, data, fullFileName);
                case "Assembly": return new AssemblyDocument(application, data, fullFileName);
                default: throw new InvalidDataException("Unknown document type: " + data.Type);
            }
        }

        /// <summary>
        /// Update and Update2 do nothing in this stub, where Inventor recomputes the document.
        /// </summary>
        public void Update()
        {
        }

        public void Update2(bool acceptErrorsAndContinue)
        {
        }

        public void Activate() => Application.ActiveDocument = this;

        public void Save()
        {
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                throw new InvalidOperationException("The document has no file name.");
            }

            System.IO.File.WriteAllText(FullFileName, Data.ToJson(), Encoding.UTF8);
        }

        internal void Restore(string json)
        {
            Data = DocumentData.FromJson<DocumentData>(json);
            Data.Bind(this);
        }

        internal void Undo()
        {
            if (UndoSteps.Count > 0)
            {
                Restore(UndoSteps.Pop());
            }
        }
    }

    public sealed class DrawingDocument : Document
    {
        internal DrawingDocument(Application application, DocumentData data, string fullFileName)
            : base(application, data, fullFileName)
        {
        }

        public Sheets Sheets => new Sheets(Data);

        public Sheet ActiveSheet => Data.Sheets.Count == 0 ? null : Data.Sheets[Math.Min(Math.Max(Data.ActiveSheet, 1), Data.Sheets.Count) - 1];

        public StylesManager StylesManager => new StylesManager(Data);
    }

    public sealed class PartDocument : Document
    {
        internal PartDocument(Application application, DocumentData data, string fullFileName)
            : base(application, data, fullFileName)
        {
        }

        public ComponentDefinition ComponentDefinition => new ComponentDefinition(Data);
    }

    public sealed class AssemblyDocument : Document
    {
        internal AssemblyDocument(Application application, DocumentData data, string fullFileName)
            : base(application, data, fullFileName)
        {
        }

        public AssemblyComponentDefinition ComponentDefinition => new AssemblyComponentDefinition(Data);
    }

    public class ComponentDefinition
    {
        internal ComponentDefinition(DocumentData data)
        {
            Data = data;
        }

        internal DocumentData Data { get; }

        public ModelStates ModelStates => new ModelStates(Data);

        public Parameters Parameters => new Parameters(Data);

        public ModelState ActiveModelState
        {
            get => ModelStates.ActiveModelState;
            set => value.Activate();
        }
    }

    public sealed class AssemblyComponentDefinition : ComponentDefinition
    {
        internal AssemblyComponentDefinition(DocumentData data)
            : base(data)
        {
        }
    }

    public sealed class ModelStates : ItemList<ModelState>
    {
        private readonly DocumentData _data;

        internal ModelStates(DocumentData data)
        {
            _data = data;
        }

        internal override List<ModelState> List => _data.ModelStates;

        public ModelState this[string name] =>
            _data.ModelStates.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException("No model state named " + name);

        public ModelState ActiveModelState =>
            _data.ModelStates.Find(s => s.Name == _data.ActiveModelState) ?? _data.ModelStates[0];

        /// <summary>A new state holding a copy of the active state's parameter values.</summary>
        public ModelState AddCopy(string newName) => AddCopy(newName, null);

        /// <summary>A new state holding a copy of the source state's parameter values.</summary>
        public ModelState AddCopy(string newName, ModelState sourceState)
        {
            if (_data.ModelStates.Exists(s => string.Equals(s.Name, newName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("A model state named " + newName + " already exists.");
            }

            ModelState copy = DocumentData.FromJson<ModelState>(DocumentData.ToJson(sourceState ?? ActiveModelState));
            copy.Name = newName;
            _data.ModelStates.Add(copy);
            copy.Bind(_data);
            return copy;
        }
    }

    [DataContract]
    public sealed class ModelState
    {
        [DataMember(Name = "name", Order = 0)] private string _name;
        [DataMember(Name = "parameters", Order = 1)] internal List<UserParameter> Parameters;

        private DocumentData _data;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public void Activate() => _data.ActiveModelState = _name;

        internal void Bind(DocumentData data)
        {
            _data = data;
            Parameters = Parameters ?? new List<UserParameter>();
            Parameters.ForEach(p => p.Owner = Parameters);
        }
    }

    public sealed class Parameters
    {
        private readonly DocumentData _data;

        internal Parameters(DocumentData data)
        {
            _data = data;
        }

        /// <summary>The user parameters of the active model state.</summary>
        public UserParameters UserParameters => new UserParameters(new ModelStates(_data).ActiveModelState.Parameters);
    }

    public sealed class UserParameters : ItemList<UserParameter>
    {
        private readonly List<UserParameter> _parameters;

        internal UserParameters(List<UserParameter> parameters)
        {
            _parameters = parameters;
        }

        internal override List<UserParameter> List => _parameters;

        public UserParameter this[string name] =>
            _parameters.Find(p => p.Name == name) ?? throw new ArgumentException("No parameter named " + name);

        public UserParameter AddByValue(string name, object value, UnitsTypeEnum units)
        {
            string expression = units == UnitsTypeEnum.kTextUnits
                ? "\"" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\"", "\"\"") + "\""
                : (Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "True" : "False");
            return Add(name, expression, units == UnitsTypeEnum.kTextUnits ? "text" : "boolean");
        }

        /// <summary>
        /// The expression is stored as given, without being checked or evaluated; Inventor rejects
        /// an expression that is not valid.
        /// </summary>
        public UserParameter AddByExpression(string name, string expression, object units) =>
            Add(name, expression, Convert.ToString(units, CultureInfo.InvariantCulture));

        private UserParameter Add(string name, string expression, string units)
        {
            if (_parameters.Exists(p => p.Name == name))
            {
                throw new ArgumentException("A parameter named " + name + " already exists.");
            }

            var parameter = new UserParameter { Name = name, Expression = expression, Units = units, Owner = _parameters };
            _parameters.Add(parameter);
            return parameter;
        }
    }

    [DataContract]
    public sealed class UserParameter
    {
        internal List<UserParameter> Owner;

        [DataMember(Name = "name", Order = 0)] public string Name { get; set; }
        [DataMember(Name = "expression", Order = 1)] public string Expression { get; set; }
        [DataMember(Name = "units", Order = 2)] public string Units { get; set; }

        /// <summary>Database units, as Inventor gives them: lengths in cm, masses in kg, angles in rad.</summary>
        public object Value
        {
            get
            {
                string expression = (Expression ?? string.Empty).Trim();
                switch (Units)
                {
                    case "text":
                        return expression.Length >= 2 && expression.StartsWith("\"") && expression.EndsWith("\"")
                            ? expression.Substring(1, expression.Length - 2).Replace("\"\"", "\"")
                            : expression;
                    case "boolean":
                        return string.Equals(expression, "True", StringComparison.OrdinalIgnoreCase);
                }

                // Only the number before the first space is read, so "10 mm * 2" gives 1.0, just
                // as "10 mm" does, and an expression that starts with a name such as "length"
                // throws a FormatException. Only mm, g and deg are converted, so a value in inches
                // or metres comes back unscaled, unlike Inventor's database units. Value is also
                // read-only in this stub, while Inventor lets it be set.
                double number = double.Parse(expression.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture);
                switch (Units)
                {
                    case "mm": return number / 10.0;
                    case "g": return number / 1000.0;
                    case "deg": return number * Math.PI / 180.0;
                    default: return number;
                }
            }
        }

        public void Delete() => Owner.Remove(this);
    }
}
