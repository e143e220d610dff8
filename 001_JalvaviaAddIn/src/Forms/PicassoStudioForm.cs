/*
 * Builds a fixed-size dialog with no maximize or minimize buttons, for choosing an Excel file and
 * sheet, picking or saving global and local templates, setting font, table anchor, column widths
 * and row heights, and creating a table. InitializeComponent creates and places every control,
 * grouping most of them into group boxes, and reads or acts on none of their values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    public partial class PicassoStudioForm : Form
    {
        private System.ComponentModel.IContainer components;

        // ---------------- Секция: источник данных ----------------
        private GroupBox groupBoxSource;
        private Button buttonRefreshSheets;
        private Button buttonBrowse;
        /// <summary>
        /// DropDownList style means a sheet can only be chosen from the list's items, never typed
        /// in.
        /// </summary>
        private ComboBox comboBoxSheet;
        private TextBox textBoxExcel;
        private Label labelSheet;
        private Label labelExcel;

        // ---------------- Секция: шаблон ----------------
        private GroupBox groupBoxTemplate;
        private Button buttonSaveLocal;
        private Button buttonSaveGlobal;
        private TextBox textBoxTemplateName;
        private Label labelTemplateName;
        private Label labelCreateTemplate;
        private Button buttonSaveTemplate;
        private Button buttonDeleteTemplate;
        /// <summary>
        /// Like comboBoxGlobal above it, this list only accepts items already in it.
        /// </summary>
        private ComboBox comboBoxLocal;
        private ComboBox comboBoxGlobal;
        private Label labelLocal;
        private Label labelGlobal;

        // ---------------- Шрифт ----------------
        private GroupBox groupBoxFont;
        private NumericUpDown numericTextHeight;
        private ComboBox comboBoxFont;
        private Label labelTextHeight;
        private Label labelFont;

        // ---------------- Позиция ----------------
        private GroupBox groupBoxPosition;
        private Label labelPositionHint;
        /// <summary>
        /// The Minimum set for this box is -2000 too: the int array { 2000, 0, 0, -2147483648 }
        /// gives the decimal magnitude 2000 with the sign bit set and scale 0.
        /// </summary>
        private NumericUpDown numericAnchorY;
        private NumericUpDown numericAnchorX;
        private Label labelAnchorY;
        private Label labelAnchorX;

        // ---------------- Значения ячеек ----------------
        private GroupBox groupBoxColumnValues;
        /// <summary>
        /// Multiline and seeded with three lines of the form "N: 6 мм", one per column.
        /// </summary>
        private TextBox textBoxColumnValues;
        private GroupBox groupBoxRowValues;
        private TextBox textBoxRowValues;

        // ---------------- Ширина таблицы ----------------
        private CheckBox checkBoxAutoWidth;
        private Label labelTableWidth;
        private NumericUpDown numericTableWidth;
        private Label labelTableWidthUnits;
        private Label labelWidthHint;

        // ---------------- X-часть ----------------
        private CheckBox checkBoxAutoRowHeights;
        /// <summary>
        /// Each X label sits 88 px right of the previous one (404, 492, 580, 668), and its numericX
        /// box sits 29 px right of it (433, 521, 609, 697).
        /// </summary>
        private Label labelX1;
        private Label labelX2;
        private Label labelX3;
        private Label labelX4;
        private NumericUpDown numericX1;
        private NumericUpDown numericX2;
        private NumericUpDown numericX3;
        private NumericUpDown numericX4;

        // ---------------- Видимость ----------------
        private CheckBox checkBoxVisibleBorders;

        // ---------------- Предварительный просмотр ----------------
        private Label labelPreviewHeight;
        private Label labelPreviewWidth;
        /// <summary>
        /// Read-only, so this box and textBoxPreviewWidth only show values and take no typing.
        /// </summary>
        private TextBox textBoxPreviewHeight;
        private TextBox textBoxPreviewWidth;

        // ---------------- Кнопка создания ----------------
        private Button buttonCreateTable;

        public PicassoStudioForm()
        {
            // Layout and NumericUpDown initialization stay suspended until every property is set,
            // so each runs once at the end.
            InitializeComponent();
        }

        /// <summary>
        /// The designer components container is never assigned, so it stays null
        /// and only base.Dispose releases the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The anchor and table-width boxes take up to 2000 mm, anchor X also negative values since
        /// it is measured from the sheet's centre; the text height and X-row boxes keep the default
        /// range of 0 to 100.
        /// </summary>
        private void InitializeComponent()
        {

            this.groupBoxSource = new System.Windows.Forms.GroupBox();
            this.buttonRefreshSheets = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.comboBoxSheet = new System.Windows.Forms.ComboBox();
            this.textBoxExcel = new System.Windows.Forms.TextBox();
            this.labelSheet = new System.Windows.Forms.Label();
            this.labelExcel = new System.Windows.Forms.Label();

            this.groupBoxTemplate = new System.Windows.Forms.GroupBox();
            this.buttonSaveLocal = new System.Windows.Forms.Button();
            this.buttonSaveGlobal = new System.Windows.Forms.Button();
            this.textBoxTemplateName = new System.Windows.Forms.TextBox();
            this.labelTemplateName = new System.Windows.Forms.Label();
            this.labelCreateTemplate = new System.Windows.Forms.Label();
            this.buttonSaveTemplate = new System.Windows.Forms.Button();
            this.buttonDeleteTemplate = new System.Windows.Forms.Button();
            this.comboBoxLocal = new System.Windows.Forms.ComboBox();
            this.comboBoxGlobal = new System.Windows.Forms.ComboBox();
            this.labelLocal = new System.Windows.Forms.Label();
            this.labelGlobal = new System.Windows.Forms.Label();

            this.groupBoxFont = new System.Windows.Forms.GroupBox();
            this.numericTextHeight = new System.Windows.Forms.NumericUpDown();
            this.comboBoxFont = new System.Windows.Forms.ComboBox();
            this.labelTextHeight = new System.Windows.Forms.Label();
            this.labelFont = new System.Windows.Forms.Label();

            this.groupBoxPosition = new System.Windows.Forms.GroupBox();
            this.labelPositionHint = new System.Windows.Forms.Label();
            this.numericAnchorY = new System.Windows.Forms.NumericUpDown();
            this.numericAnchorX = new System.Windows.Forms.NumericUpDown();
            this.labelAnchorY = new System.Windows.Forms.Label();
            this.labelAnchorX = new System.Windows.Forms.Label();

            this.groupBoxColumnValues = new System.Windows.Forms.GroupBox();
            this.textBoxColumnValues = new System.Windows.Forms.TextBox();
            this.groupBoxRowValues = new System.Windows.Forms.GroupBox();
            this.textBoxRowValues = new System.Windows.Forms.TextBox();

            this.checkBoxAutoWidth = new System.Windows.Forms.CheckBox();
            this.labelTableWidth = new System.Windows.Forms.Label();
            this.numericTableWidth = new System.Windows.Forms.NumericUpDown();
            this.labelTableWidthUnits = new System.Windows.Forms.Label();
            this.labelWidthHint = new System.Windows.Forms.Label();

            this.checkBoxAutoRowHeights = new System.Windows.Forms.CheckBox();
            this.labelX1 = new System.Windows.Forms.Label();
            this.labelX2 = new System.Windows.Forms.Label();
            this.labelX3 = new System.Windows.Forms.Label();
            this.labelX4 = new System.Windows.Forms.Label();
            this.numericX1 = new System.Windows.Forms.NumericUpDown();
            this.numericX2 = new System.Windows.Forms.NumericUpDown();
            this.numericX3 = new System.Windows.Forms.NumericUpDown();
            this.numericX4 = new System.Windows.Forms.NumericUpDown();

            this.checkBoxVisibleBorders = new System.Windows.Forms.CheckBox();
            this.labelPreviewHeight = new System.Windows.Forms.Label();
            this.labelPreviewWidth = new System.Windows.Forms.Label();
            this.textBoxPreviewHeight = new System.Windows.Forms.TextBox();
            this.textBoxPreviewWidth = new System.Windows.Forms.TextBox();
            this.buttonCreateTable = new System.Windows.Forms.Button();

            this.groupBoxSource.SuspendLayout();
            this.groupBoxTemplate.SuspendLayout();
            this.groupBoxFont.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTextHeight)).BeginInit();
            this.groupBoxPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericAnchorY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAnchorX)).BeginInit();
            this.groupBoxColumnValues.SuspendLayout();
            this.groupBoxRowValues.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTableWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX4)).BeginInit();
            this.SuspendLayout();

// ================= groupBoxSource =================
this.groupBoxSource.Controls.Add(this.buttonRefreshSheets);
this.groupBoxSource.Controls.Add(this.buttonBrowse);
this.groupBoxSource.Controls.Add(this.comboBoxSheet);
this.groupBoxSource.Controls.Add(this.textBoxExcel);
this.groupBoxSource.Controls.Add(this.labelSheet);
this.groupBoxSource.Controls.Add(this.labelExcel);
this.groupBoxSource.Location = new System.Drawing.Point(12, 12);
this.groupBoxSource.Name = "groupBoxSource";
this.groupBoxSource.Size = new System.Drawing.Size(778, 86);
this.groupBoxSource.TabIndex = 0;
this.groupBoxSource.TabStop = false;
this.groupBoxSource.Text = "Источник данных";

this.buttonRefreshSheets.Location = new System.Drawing.Point(696, 16);
this.buttonRefreshSheets.Name = "buttonRefreshSheets";
this.buttonRefreshSheets.Size = new System.Drawing.Size(75, 23);
this.buttonRefreshSheets.TabIndex = 5;
this.buttonRefreshSheets.Text = "Обновить";
this.buttonRefreshSheets.UseVisualStyleBackColor = true;

this.buttonBrowse.Location = new System.Drawing.Point(616, 16);
this.buttonBrowse.Name = "buttonBrowse";
this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
this.buttonBrowse.TabIndex = 4;
this.buttonBrowse.Text = "Обзор";
this.buttonBrowse.UseVisualStyleBackColor = true;

this.comboBoxSheet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxSheet.FormattingEnabled = true;
this.comboBoxSheet.Location = new System.Drawing.Point(100, 49);
this.comboBoxSheet.Name = "comboBoxSheet";
this.comboBoxSheet.Size = new System.Drawing.Size(508, 21);
this.comboBoxSheet.TabIndex = 3;

this.textBoxExcel.Location = new System.Drawing.Point(100, 22);
this.textBoxExcel.Name = "textBoxExcel";
this.textBoxExcel.Size = new System.Drawing.Size(510, 20);
this.textBoxExcel.TabIndex = 2;
this.textBoxExcel.Text = string.Empty;

this.labelSheet.AutoSize = true;
this.labelSheet.Location = new System.Drawing.Point(18, 52);
this.labelSheet.Name = "labelSheet";
this.labelSheet.Size = new System.Drawing.Size(61, 13);
this.labelSheet.TabIndex = 1;
this.labelSheet.Text = "Лист Excel";

this.labelExcel.AutoSize = true;
this.labelExcel.Location = new System.Drawing.Point(18, 25);
this.labelExcel.Name = "labelExcel";
this.labelExcel.Size = new System.Drawing.Size(62, 13);
this.labelExcel.TabIndex = 0;
this.labelExcel.Text = "Excel-файл";

// ================= groupBoxTemplate =================

this.groupBoxTemplate.Controls.Add(this.buttonSaveLocal);
this.groupBoxTemplate.Controls.Add(this.buttonSaveGlobal);
this.groupBoxTemplate.Controls.Add(this.textBoxTemplateName);
this.groupBoxTemplate.Controls.Add(this.labelTemplateName);
this.groupBoxTemplate.Controls.Add(this.labelCreateTemplate);
this.groupBoxTemplate.Controls.Add(this.buttonSaveTemplate);
this.groupBoxTemplate.Controls.Add(this.buttonDeleteTemplate);
this.groupBoxTemplate.Controls.Add(this.comboBoxLocal);
this.groupBoxTemplate.Controls.Add(this.comboBoxGlobal);
this.groupBoxTemplate.Controls.Add(this.labelLocal);
this.groupBoxTemplate.Controls.Add(this.labelGlobal);
this.groupBoxTemplate.Location = new System.Drawing.Point(12, 104);
this.groupBoxTemplate.Name = "groupBoxTemplate";
this.groupBoxTemplate.Size = new System.Drawing.Size(778, 167);
this.groupBoxTemplate.TabIndex = 1;
this.groupBoxTemplate.TabStop = false;
this.groupBoxTemplate.Text = "Выбор шаблона";

this.buttonSaveLocal.Location = new System.Drawing.Point(409, 134);
this.buttonSaveLocal.Name = "buttonSaveLocal";
this.buttonSaveLocal.Size = new System.Drawing.Size(166, 23);
this.buttonSaveLocal.TabIndex = 11;
this.buttonSaveLocal.Text = "Сохранить как локальный";
this.buttonSaveLocal.UseVisualStyleBackColor = true;

this.buttonSaveGlobal.Location = new System.Drawing.Point(100, 134);
this.buttonSaveGlobal.Name = "buttonSaveGlobal";
this.buttonSaveGlobal.Size = new System.Drawing.Size(166, 23);
this.buttonSaveGlobal.TabIndex = 10;
this.buttonSaveGlobal.Text = "Сохранить как глобальный";
this.buttonSaveGlobal.UseVisualStyleBackColor = true;

this.textBoxTemplateName.Location = new System.Drawing.Point(100, 108);
this.textBoxTemplateName.Name = "textBoxTemplateName";
this.textBoxTemplateName.Size = new System.Drawing.Size(510, 20);
this.textBoxTemplateName.TabIndex = 9;

this.labelTemplateName.AutoSize = true;
this.labelTemplateName.Location = new System.Drawing.Point(18, 111);
this.labelTemplateName.Name = "labelTemplateName";
this.labelTemplateName.Size = new System.Drawing.Size(29, 13);
this.labelTemplateName.TabIndex = 8;
this.labelTemplateName.Text = "Имя";

this.labelCreateTemplate.AutoSize = true;
this.labelCreateTemplate.Location = new System.Drawing.Point(18, 88);
this.labelCreateTemplate.Name = "labelCreateTemplate";
this.labelCreateTemplate.Size = new System.Drawing.Size(125, 13);
this.labelCreateTemplate.TabIndex = 7;
this.labelCreateTemplate.Text = "Создать новый шаблон";

this.buttonSaveTemplate.Location = new System.Drawing.Point(697, 22);
this.buttonSaveTemplate.Name = "buttonSaveTemplate";
this.buttonSaveTemplate.Size = new System.Drawing.Size(75, 23);
this.buttonSaveTemplate.TabIndex = 6;
this.buttonSaveTemplate.Text = "Сохранить";
this.buttonSaveTemplate.UseVisualStyleBackColor = true;

this.buttonDeleteTemplate.Location = new System.Drawing.Point(616, 22);
this.buttonDeleteTemplate.Name = "buttonDeleteTemplate";
this.buttonDeleteTemplate.Size = new System.Drawing.Size(75, 23);
this.buttonDeleteTemplate.TabIndex = 5;
this.buttonDeleteTemplate.Text = "Удалить";
this.buttonDeleteTemplate.UseVisualStyleBackColor = true;

this.comboBoxLocal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxLocal.FormattingEnabled = true;
this.comboBoxLocal.Location = new System.Drawing.Point(100, 51);
this.comboBoxLocal.Name = "comboBoxLocal";
this.comboBoxLocal.Size = new System.Drawing.Size(510, 21);
this.comboBoxLocal.TabIndex = 4;

this.comboBoxGlobal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxGlobal.FormattingEnabled = true;
this.comboBoxGlobal.Location = new System.Drawing.Point(100, 24);
this.comboBoxGlobal.Name = "comboBoxGlobal";
this.comboBoxGlobal.Size = new System.Drawing.Size(510, 21);
this.comboBoxGlobal.TabIndex = 3;

this.labelLocal.AutoSize = true;
this.labelLocal.Location = new System.Drawing.Point(18, 54);
this.labelLocal.Name = "labelLocal";
this.labelLocal.Size = new System.Drawing.Size(65, 13);
this.labelLocal.TabIndex = 2;
this.labelLocal.Text = "Локальный";

this.labelGlobal.AutoSize = true;
this.labelGlobal.Location = new System.Drawing.Point(18, 27);
this.labelGlobal.Name = "labelGlobal";
this.labelGlobal.Size = new System.Drawing.Size(69, 13);
this.labelGlobal.TabIndex = 1;
this.labelGlobal.Text = "Глобальный";

// ================= groupBoxFont =================

this.groupBoxFont.Controls.Add(this.numericTextHeight);
this.groupBoxFont.Controls.Add(this.comboBoxFont);
this.groupBoxFont.Controls.Add(this.labelTextHeight);
this.groupBoxFont.Controls.Add(this.labelFont);
this.groupBoxFont.Location = new System.Drawing.Point(12, 277);
this.groupBoxFont.Name = "groupBoxFont";
this.groupBoxFont.Size = new System.Drawing.Size(244, 96);
this.groupBoxFont.TabIndex = 2;
this.groupBoxFont.TabStop = false;
this.groupBoxFont.Text = "Текст";

this.numericTextHeight.DecimalPlaces = 2;
this.numericTextHeight.Location = new System.Drawing.Point(100, 51);
this.numericTextHeight.Name = "numericTextHeight";
this.numericTextHeight.Size = new System.Drawing.Size(111, 20);
this.numericTextHeight.TabIndex = 3;

this.comboBoxFont.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this.comboBoxFont.FormattingEnabled = true;
this.comboBoxFont.Location = new System.Drawing.Point(100, 24);
this.comboBoxFont.Name = "comboBoxFont";
this.comboBoxFont.Size = new System.Drawing.Size(111, 21);
this.comboBoxFont.TabIndex = 2;

this.labelTextHeight.AutoSize = true;
this.labelTextHeight.Location = new System.Drawing.Point(18, 53);
this.labelTextHeight.Name = "labelTextHeight";
this.labelTextHeight.Size = new System.Drawing.Size(71, 13);
this.labelTextHeight.TabIndex = 1;
this.labelTextHeight.Text = "Высота букв";

this.labelFont.AutoSize = true;
this.labelFont.Location = new System.Drawing.Point(18, 27);
this.labelFont.Name = "labelFont";
this.labelFont.Size = new System.Drawing.Size(41, 13);
this.labelFont.TabIndex = 0;
this.labelFont.Text = "Шрифт";

// ================= groupBoxPosition =================

this.groupBoxPosition.Controls.Add(this.labelPositionHint);
this.groupBoxPosition.Controls.Add(this.numericAnchorY);
this.groupBoxPosition.Controls.Add(this.numericAnchorX);
this.groupBoxPosition.Controls.Add(this.labelAnchorY);
this.groupBoxPosition.Controls.Add(this.labelAnchorX);
this.groupBoxPosition.Location = new System.Drawing.Point(272, 277);
this.groupBoxPosition.Name = "groupBoxPosition";
this.groupBoxPosition.Size = new System.Drawing.Size(518, 96);
this.groupBoxPosition.TabIndex = 3;
this.groupBoxPosition.TabStop = false;
this.groupBoxPosition.Text = "Текст";

this.labelPositionHint.Location = new System.Drawing.Point(334, 22);
this.labelPositionHint.Name = "labelPositionHint";
this.labelPositionHint.Size = new System.Drawing.Size(170, 39);
this.labelPositionHint.TabIndex = 4;
this.labelPositionHint.Text = "Задаётся положение верхней центральной точки таблицы";

this.numericAnchorY.DecimalPlaces = 2;
this.numericAnchorY.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
this.numericAnchorY.Minimum = new decimal(new int[] { 2000, 0, 0, -2147483648 });
this.numericAnchorY.Location = new System.Drawing.Point(202, 50);
this.numericAnchorY.Name = "numericAnchorY";
this.numericAnchorY.Size = new System.Drawing.Size(111, 20);
this.numericAnchorY.TabIndex = 3;

this.numericAnchorX.DecimalPlaces = 2;
this.numericAnchorX.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
this.numericAnchorX.Minimum = new decimal(new int[] { 2000, 0, 0, -2147483648 });
this.numericAnchorX.Location = new System.Drawing.Point(202, 24);
this.numericAnchorX.Name = "numericAnchorX";
this.numericAnchorX.Size = new System.Drawing.Size(111, 20);
this.numericAnchorX.TabIndex = 2;

this.labelAnchorY.AutoSize = true;
this.labelAnchorY.Location = new System.Drawing.Point(18, 52);
this.labelAnchorY.Name = "labelAnchorY";
this.labelAnchorY.Size = new System.Drawing.Size(136, 13);
this.labelAnchorY.TabIndex = 1;
this.labelAnchorY.Text = "Положение таблицы по Y";

this.labelAnchorX.AutoSize = true;
this.labelAnchorX.Location = new System.Drawing.Point(18, 26);
this.labelAnchorX.Name = "labelAnchorX";
this.labelAnchorX.Size = new System.Drawing.Size(136, 13);
this.labelAnchorX.TabIndex = 0;
this.labelAnchorX.Text = "Положение таблицы по X";

// ================= groupBoxColumnValues =================

this.groupBoxColumnValues.Controls.Add(this.textBoxColumnValues);
this.groupBoxColumnValues.Location = new System.Drawing.Point(12, 379);
this.groupBoxColumnValues.Name = "groupBoxColumnValues";
this.groupBoxColumnValues.Size = new System.Drawing.Size(386, 144);
this.groupBoxColumnValues.TabIndex = 4;
this.groupBoxColumnValues.TabStop = false;
this.groupBoxColumnValues.Text = "Значения ширины столбцов";

this.textBoxColumnValues.Location = new System.Drawing.Point(12, 19);
this.textBoxColumnValues.Multiline = true;
this.textBoxColumnValues.Name = "textBoxColumnValues";
this.textBoxColumnValues.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
this.textBoxColumnValues.Size = new System.Drawing.Size(358, 113);
this.textBoxColumnValues.TabIndex = 0;
this.textBoxColumnValues.Text = "1: 6 мм\r\n2: 6 мм\r\n3: 6 мм";

// ================= groupBoxRowValues =================

this.groupBoxRowValues.Controls.Add(this.textBoxRowValues);
this.groupBoxRowValues.Location = new System.Drawing.Point(404, 379);
this.groupBoxRowValues.Name = "groupBoxRowValues";
this.groupBoxRowValues.Size = new System.Drawing.Size(386, 144);
this.groupBoxRowValues.TabIndex = 5;
this.groupBoxRowValues.TabStop = false;
this.groupBoxRowValues.Text = "Значения высоты строк";

this.textBoxRowValues.Location = new System.Drawing.Point(12, 19);
this.textBoxRowValues.Multiline = true;
this.textBoxRowValues.Name = "textBoxRowValues";
this.textBoxRowValues.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
this.textBoxRowValues.Size = new System.Drawing.Size(358, 113);
this.textBoxRowValues.TabIndex = 0;
this.textBoxRowValues.Text = "1: 6 мм\r\n2: 6 мм\r\n3: 6 мм";

// ================= Ширина таблицы =================

this.checkBoxAutoWidth.Location = new System.Drawing.Point(12, 531);
this.checkBoxAutoWidth.Name = "checkBoxAutoWidth";
this.checkBoxAutoWidth.Size = new System.Drawing.Size(157, 35);
this.checkBoxAutoWidth.TabIndex = 6;
this.checkBoxAutoWidth.Text = "Автовыравнивание\r\nширины столбцов";
this.checkBoxAutoWidth.UseVisualStyleBackColor = true;

this.labelTableWidth.AutoSize = true;
this.labelTableWidth.Location = new System.Drawing.Point(179, 540);
this.labelTableWidth.Name = "labelTableWidth";
this.labelTableWidth.Size = new System.Drawing.Size(92, 13);
this.labelTableWidth.TabIndex = 7;
this.labelTableWidth.Text = "Ширина таблицы";

this.numericTableWidth.DecimalPlaces = 2;
this.numericTableWidth.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
this.numericTableWidth.Location = new System.Drawing.Point(268, 538);
this.numericTableWidth.Name = "numericTableWidth";
this.numericTableWidth.Size = new System.Drawing.Size(60, 20);
this.numericTableWidth.TabIndex = 8;

this.labelTableWidthUnits.AutoSize = true;
this.labelTableWidthUnits.Location = new System.Drawing.Point(334, 540);
this.labelTableWidthUnits.Name = "labelTableWidthUnits";
this.labelTableWidthUnits.Size = new System.Drawing.Size(23, 13);
this.labelTableWidthUnits.TabIndex = 9;
this.labelTableWidthUnits.Text = "мм";

this.labelWidthHint.Location = new System.Drawing.Point(12, 568);
this.labelWidthHint.Name = "labelWidthHint";
this.labelWidthHint.Size = new System.Drawing.Size(342, 32);
this.labelWidthHint.TabIndex = 10;
this.labelWidthHint.Text = "Значения ширины берутся из экселя и меняются пропорционально.";

// ================= X-часть =================

this.checkBoxAutoRowHeights.AutoSize = true;
this.checkBoxAutoRowHeights.Location = new System.Drawing.Point(404, 533);
this.checkBoxAutoRowHeights.Name = "checkBoxAutoRowHeights";
this.checkBoxAutoRowHeights.Size = new System.Drawing.Size(311, 17);
this.checkBoxAutoRowHeights.TabIndex = 11;
this.checkBoxAutoRowHeights.Text = "Использовать значения высоты ячеек с X строк текста";
this.checkBoxAutoRowHeights.UseVisualStyleBackColor = true;

this.labelX1.AutoSize = true;
this.labelX1.Location = new System.Drawing.Point(404, 563);
this.labelX1.Name = "labelX1";
this.labelX1.Size = new System.Drawing.Size(26, 13);
this.labelX1.TabIndex = 12;
this.labelX1.Text = "X=1";

this.labelX2.AutoSize = true;
this.labelX2.Location = new System.Drawing.Point(492, 563);
this.labelX2.Name = "labelX2";
this.labelX2.Size = new System.Drawing.Size(26, 13);
this.labelX2.TabIndex = 13;
this.labelX2.Text = "X=2";

this.labelX3.AutoSize = true;
this.labelX3.Location = new System.Drawing.Point(580, 563);
this.labelX3.Name = "labelX3";
this.labelX3.Size = new System.Drawing.Size(26, 13);
this.labelX3.TabIndex = 14;
this.labelX3.Text = "X=3";

this.labelX4.AutoSize = true;
this.labelX4.Location = new System.Drawing.Point(668, 563);
this.labelX4.Name = "labelX4";
this.labelX4.Size = new System.Drawing.Size(26, 13);
this.labelX4.TabIndex = 15;
this.labelX4.Text = "X=4";

this.numericX1.DecimalPlaces = 2;
this.numericX1.Location = new System.Drawing.Point(433, 560);
this.numericX1.Name = "numericX1";
this.numericX1.Size = new System.Drawing.Size(49, 20);
this.numericX1.TabIndex = 16;

this.numericX2.DecimalPlaces = 2;
this.numericX2.Location = new System.Drawing.Point(521, 560);
this.numericX2.Name = "numericX2";
this.numericX2.Size = new System.Drawing.Size(49, 20);
this.numericX2.TabIndex = 17;

this.numericX3.DecimalPlaces = 2;
this.numericX3.Location = new System.Drawing.Point(609, 560);
this.numericX3.Name = "numericX3";
this.numericX3.Size = new System.Drawing.Size(49, 20);
this.numericX3.TabIndex = 18;

this.numericX4.DecimalPlaces = 2;
this.numericX4.Location = new System.Drawing.Point(697, 560);
this.numericX4.Name = "numericX4";
this.numericX4.Size = new System.Drawing.Size(49, 20);
this.numericX4.TabIndex = 19;

// ================= Видимость =================

this.checkBoxVisibleBorders.AutoSize = true;
this.checkBoxVisibleBorders.Location = new System.Drawing.Point(404, 586);
this.checkBoxVisibleBorders.Name = "checkBoxVisibleBorders";
this.checkBoxVisibleBorders.Size = new System.Drawing.Size(166, 17);
this.checkBoxVisibleBorders.TabIndex = 20;
this.checkBoxVisibleBorders.Text = "Видимость границ таблицы";
this.checkBoxVisibleBorders.UseVisualStyleBackColor = true;

// ================= Поля =================

this.labelPreviewHeight.AutoSize = true;
this.labelPreviewHeight.Location = new System.Drawing.Point(12, 622);
this.labelPreviewHeight.Name = "labelPreviewHeight";
this.labelPreviewHeight.Size = new System.Drawing.Size(91, 13);
this.labelPreviewHeight.TabIndex = 21;
this.labelPreviewHeight.Text = "Высота таблицы";

this.labelPreviewWidth.AutoSize = true;
this.labelPreviewWidth.Location = new System.Drawing.Point(201, 622);
this.labelPreviewWidth.Name = "labelPreviewWidth";
this.labelPreviewWidth.Size = new System.Drawing.Size(92, 13);
this.labelPreviewWidth.TabIndex = 22;
this.labelPreviewWidth.Text = "Ширина таблицы";

this.textBoxPreviewHeight.Location = new System.Drawing.Point(98, 619);
this.textBoxPreviewHeight.Name = "textBoxPreviewHeight";
this.textBoxPreviewHeight.ReadOnly = true;
this.textBoxPreviewHeight.Size = new System.Drawing.Size(88, 20);
this.textBoxPreviewHeight.TabIndex = 23;

this.textBoxPreviewWidth.Location = new System.Drawing.Point(290, 619);
this.textBoxPreviewWidth.Name = "textBoxPreviewWidth";
this.textBoxPreviewWidth.ReadOnly = true;
this.textBoxPreviewWidth.Size = new System.Drawing.Size(88, 20);
this.textBoxPreviewWidth.TabIndex = 24;

this.buttonCreateTable.Location = new System.Drawing.Point(694, 617);
this.buttonCreateTable.Name = "buttonCreateTable";
this.buttonCreateTable.Size = new System.Drawing.Size(96, 23);
this.buttonCreateTable.TabIndex = 25;
this.buttonCreateTable.Text = "Создать таблицу";
this.buttonCreateTable.UseVisualStyleBackColor = true;

// ================= Форма =================

this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(802, 649);
this.Controls.Add(this.buttonCreateTable);
this.Controls.Add(this.textBoxPreviewWidth);
this.Controls.Add(this.textBoxPreviewHeight);
this.Controls.Add(this.labelPreviewWidth);
this.Controls.Add(this.labelPreviewHeight);
this.Controls.Add(this.checkBoxVisibleBorders);
this.Controls.Add(this.numericX4);
this.Controls.Add(this.numericX3);
this.Controls.Add(this.numericX2);
this.Controls.Add(this.numericX1);
this.Controls.Add(this.labelX4);
this.Controls.Add(this.labelX3);
this.Controls.Add(this.labelX2);
this.Controls.Add(this.labelX1);
this.Controls.Add(this.checkBoxAutoRowHeights);
this.Controls.Add(this.labelWidthHint);
this.Controls.Add(this.labelTableWidthUnits);
this.Controls.Add(this.numericTableWidth);
this.Controls.Add(this.labelTableWidth);
this.Controls.Add(this.checkBoxAutoWidth);
this.Controls.Add(this.groupBoxRowValues);
this.Controls.Add(this.groupBoxColumnValues);
this.Controls.Add(this.groupBoxPosition);
this.Controls.Add(this.groupBoxFont);
this.Controls.Add(this.groupBoxTemplate);
this.Controls.Add(this.groupBoxSource);
this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
this.MaximizeBox = false;
this.MinimizeBox = false;
this.Name = "PicassoStudioForm";
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
this.Text = "Picasso";

            this.groupBoxSource.ResumeLayout(false);
            this.groupBoxSource.PerformLayout();
            this.groupBoxTemplate.ResumeLayout(false);
            this.groupBoxTemplate.PerformLayout();
            this.groupBoxFont.ResumeLayout(false);
            this.groupBoxFont.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTextHeight)).EndInit();
            this.groupBoxPosition.ResumeLayout(false);
            this.groupBoxPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericAnchorY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAnchorX)).EndInit();
            this.groupBoxColumnValues.ResumeLayout(false);
            this.groupBoxColumnValues.PerformLayout();
            this.groupBoxRowValues.ResumeLayout(false);
            this.groupBoxRowValues.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTableWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericX4)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
