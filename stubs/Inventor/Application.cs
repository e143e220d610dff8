// Stand-in for the Autodesk Inventor API (namespace Inventor), which these machines lack. It holds
// only the types and members that the add-in calls, as a plain in-memory model: what the add-in
// adds, sets, copies or deletes is really changed and reads back. Documents are JSON files (see
// Documents.cs). Inventor itself is not rebuilt here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    /// <summary>
    /// Copy, paste and undo are stub commands: copy keeps the one selected sheet as JSON, paste
    /// appends a copy of it to the active drawing or throws, and undo restores the state saved
    /// before the last ended transaction.
    /// </summary>
    public enum CommandTypesEnum { kShapeEditCmdType = 1, kQueryOnlyCmdType = 2, kFilePropertyEditCmdType = 4, kNonShapeEditCmdType = 8 }

    public enum ButtonDisplayEnum { kDisplayTextInLearningMode = 0, kAlwaysDisplayText = 1, kNoTextWithIcon = 2 }

    public enum HorizontalTextAlignmentEnum { kAlignTextLeft = 19969, kAlignTextCenter = 19970, kAlignTextRight = 19971 }

    public enum VerticalTextAlignmentEnum { kAlignTextUpper = 25601, kAlignTextMiddle = 25602, kAlignTextLower = 25603 }

    public enum UnitsTypeEnum { kTextUnits = 11347, kBooleanUnits = 11348 }

    public enum ValueTypeEnum { kDoubleType = 14595 }

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);

    public delegate void UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(NameValueMap Context);

    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandID);
        object Automation { get; }
    }

    public sealed class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application)
        {
            Application = application;
        }

        public Application Application { get; }
    }

    /// <summary>
    /// Empty in this stub, so every event handler gets a map with no entries.
    /// </summary>
    public sealed class NameValueMap
    {
    }

    public sealed class Application
    {
        public Application()
        {
            Documents = new Documents(this);
            CommandManager = new CommandManager(this);
            UserInterfaceManager = new UserInterfaceManager();
            TransientGeometry = new TransientGeometry();
            TransactionManager = new TransactionManager();
        }

        /// <summary>
        /// Settable in this stub; in Inventor, ActiveDocument is read-only.
        /// </summary>
        public Document ActiveDocument { get; set; }
        public Documents Documents { get; }
        public CommandManager CommandManager { get; }
        public UserInterfaceManager UserInterfaceManager { get; }
        public TransientGeometry TransientGeometry { get; }
        public TransactionManager TransactionManager { get; }
        /// <summary>
        /// Settable here and 0 until set; in Inventor, it is the read-only handle of the main
        /// window.
        /// </summary>
        public int MainFrameHWND { get; set; }
    }

    /// <summary>Base of the 1-based collections: Count, enumeration and Item by position.</summary>
    public abstract class ItemList<T> : IEnumerable
    {
        internal abstract List<T> List { get; }

        public int Count => List.Count;

        public T this[int index]
        {
            get
            {
                if (index < 1 || index > List.Count)
                {
                    // Inventor reports a bad index as a COMException, not as an ArgumentException.
                    throw new ArgumentException("Index out of range: " + index);
                }

                return List[index - 1];
            }
        }

        public IEnumerator GetEnumerator() => List.ToArray().GetEnumerator();
    }

    public sealed class UserInterfaceManager
    {
        /// <summary>
        /// Only these three ribbons exist in this stub, so any other name, such as ZeroDoc, throws.
        /// </summary>
        private readonly Dictionary<string, Ribbon> _ribbons = new Dictionary<string, Ribbon>
        {
            ["Drawing"] = new Ribbon("Drawing"),
            ["Part"] = new Ribbon("Part"),
            ["Assembly"] = new Ribbon("Assembly")
        };

        public UserInterfaceEvents UserInterfaceEvents { get; } = new UserInterfaceEvents();

        public Ribbons Ribbons => new Ribbons(_ribbons);
    }

    public sealed class Ribbons
    {
        private readonly Dictionary<string, Ribbon> _ribbons;

        internal Ribbons(Dictionary<string, Ribbon> ribbons)
        {
            _ribbons = ribbons;
        }

        public Ribbon this[string name] => _ribbons.TryGetValue(name, out Ribbon ribbon)
            ? ribbon
            : throw new ArgumentException("No ribbon named " + name);
    }

    public sealed class UserInterfaceEvents
    {
        public event UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterface;

        /// <summary>What Inventor does when the user resets the ribbon.</summary>
        public void ResetRibbonInterface() => OnResetRibbonInterface?.Invoke(new NameValueMap());
    }

    public sealed class Ribbon
    {
        internal Ribbon(string name)
        {
            RibbonTabs = new RibbonTabs();
        }

        public RibbonTabs RibbonTabs { get; }
    }

    public sealed class RibbonTabs : ItemList<RibbonTab>
    {
        private readonly List<RibbonTab> _tabs = new List<RibbonTab>();

        internal override List<RibbonTab> List => _tabs;

        /// <summary>
        /// The client id, the target tab and both flags are ignored, and tabs are always appended
        /// instead of being placed next to the target tab.
        /// </summary>
        public RibbonTab Add(string displayName, string internalName, string clientId, string targetTab, bool insertBeforeTargetTab, bool contextual)
        {
            var tab = new RibbonTab(this, displayName, internalName);
            _tabs.Add(tab);
            return tab;
        }
    }

    public sealed class RibbonTab
    {
        private readonly RibbonTabs _owner;

        internal RibbonTab(RibbonTabs owner, string displayName, string internalName)
        {
            _owner = owner;
            DisplayName = displayName;
            InternalName = internalName;
        }

        public string DisplayName { get; }
        public string InternalName { get; }
        public RibbonPanels RibbonPanels { get; } = new RibbonPanels();

        public void Delete() => _owner.List.Remove(this);
    }

    public sealed class RibbonPanels : ItemList<RibbonPanel>
    {
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        internal override List<RibbonPanel> List => _panels;

        /// <summary>
        /// The target panel and the insert flag are ignored, and panels are always appended.
        /// </summary>
        public RibbonPanel Add(string displayName, string internalName, string clientId, string targetPanel, bool insertBeforeTargetPanel)
        {
            var panel = new RibbonPanel(displayName, internalName);
            _panels.Add(panel);
            return panel;
        }
    }

    public sealed class RibbonPanel
    {
        internal RibbonPanel(string displayName, string internalName)
        {
            DisplayName = displayName;
            InternalName = internalName;
        }

        public string DisplayName { get; }
        public string InternalName { get; }
        public CommandControls CommandControls { get; } = new CommandControls();
    }

    public sealed class CommandControls : ItemList<CommandControl>
    {
        private readonly List<CommandControl> _controls = new List<CommandControl>();

        internal override List<CommandControl> List => _controls;

        /// <summary>
        /// Icon size, text display and the target control are ignored, and buttons are always
        /// appended in call order.
        /// </summary>
        public CommandControl AddButton(ButtonDefinition buttonDefinition, bool useLargeIcon, bool showText, string targetControlInternalName, bool insertBeforeTargetControl)
        {
            var control = new CommandControl(buttonDefinition);
            _controls.Add(control);
            return control;
        }
    }

    public sealed class CommandControl
    {
        internal CommandControl(ControlDefinition definition)
        {
            ControlDefinition = definition;
        }

        public string InternalName => ControlDefinition.InternalName;
        public ControlDefinition ControlDefinition { get; }
    }

    public sealed class CommandManager
    {
        private readonly Application _application;
        private Sheet _selected;
        private string _clipboard;

        internal CommandManager(Application application)
        {
            _application = application;
            ControlDefinitions = new ControlDefinitions();
            ControlDefinitions.AddBuiltIn("AppCopyCmd", () => _clipboard = _selected == null ? null : DocumentData.ToJson(_selected));
            ControlDefinitions.AddBuiltIn("AppPasteCmd", Paste);
            ControlDefinitions.AddBuiltIn("AppUndoCmd", () => _application.ActiveDocument?.Undo());
        }

        public ControlDefinitions ControlDefinitions { get; }

        /// <summary>
        /// Only one Sheet is kept, and any other entity clears it; Inventor would add the entity to
        /// the select set.
        /// </summary>
        public void DoSelect(object entity) => _selected = entity as Sheet;

        public void DoUnSelect(object entity)
        {
            if (ReferenceEquals(_selected, entity))
            {
                _selected = null;
            }
        }

        /// <summary>
        /// Does nothing in this stub; Inventor ends the command that is running.
        /// </summary>
        public void StopActiveCommand()
        {
        }

        private void Paste()
        {
            if (_clipboard == null || !(_application.ActiveDocument is DrawingDocument drawing))
            {
                throw new InvalidOperationException("Nothing to paste.");
            }

            drawing.Data.AddSheet(DocumentData.FromJson<Sheet>(_clipboard));
        }
    }

    public sealed class ControlDefinitions
    {
        private readonly List<ControlDefinition> _definitions = new List<ControlDefinition>();

        public ControlDefinition this[string internalName] =>
            _definitions.Find(d => d.InternalName == internalName)
            ?? throw new ArgumentException("No control definition named " + internalName);

        /// <summary>
        /// Only the two names are kept; the classification, client id, texts, icons and display
        /// mode are ignored.
        /// </summary>
        public ButtonDefinition AddButtonDefinition(string displayName, string internalName, CommandTypesEnum classification, object clientId, string descriptionText, string toolTipText, object standardIcon, object largeIcon, ButtonDisplayEnum buttonDisplay)
        {
            if (_definitions.Exists(d => d.InternalName == internalName))
            {
                throw new ArgumentException("A control definition named " + internalName + " already exists.");
            }

            var button = new ButtonDefinition(displayName, internalName);
            _definitions.Add(button);
            return button;
        }

        internal void AddBuiltIn(string internalName, Action action) => _definitions.Add(new ControlDefinition(internalName, internalName, action));
    }

    public class ControlDefinition
    {
        private readonly Action _action;

        internal ControlDefinition(string displayName, string internalName, Action action)
        {
            DisplayName = displayName;
            InternalName = internalName;
            _action = action;
        }

        public string DisplayName { get; }
        public string InternalName { get; }
        public bool Enabled { get; set; } = true;

        public virtual void Execute() => _action();
    }

    public sealed class ButtonDefinition : ControlDefinition
    {
        internal ButtonDefinition(string displayName, string internalName)
            : base(displayName, internalName, null)
        {
        }

        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;

        public override void Execute() => OnExecute?.Invoke(new NameValueMap());
    }

    public sealed class TransactionManager
    {
        public Transaction StartTransaction(Document document, string displayName) => new Transaction(document, displayName);
    }

    public sealed class Transaction
    {
        private readonly Document _document;
        private readonly string _snapshot;

        internal Transaction(Document document, string displayName)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _snapshot = document.Data.ToJson();
        }

        /// <summary>Commits: the state before the transaction becomes the next undo step.</summary>
        public void End() => _document.UndoSteps.Push(_snapshot);

        public void Abort() => _document.Restore(_snapshot);
    }

    public sealed class TransientGeometry
    {
        public Point2d CreatePoint2d(double x = 0, double y = 0) => new Point2d { X = x, Y = y };
    }
}
