using System;
using System.Windows.Forms;

namespace Jalvavia.AddIn.Forms
{
    public class MimicModelDraftForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBoxSource;
        private Button buttonBrowse;
        private ComboBox comboBoxSheet;
        private TextBox textBoxExcel;
        private Label labelSheet;
        private Label labelExcel;
        private GroupBox groupBoxCreateMode;
        private ComboBox comboBoxTemplateState;
        private Label labelStateCount;
        private Label labelTemplateState;
        private NumericUpDown numericStateCount;
        private Button buttonCreateStates;
        private Button buttonImportVariables;

        public MimicModelDraftForm()
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.None;
            ApplyCaptions();
        }

        public TextBox ExcelPathTextBox => textBoxExcel;

        public ComboBox SheetComboBox => comboBoxSheet;

        public ComboBox TemplateStateComboBox => comboBoxTemplateState;

        public NumericUpDown StateCountNumeric => numericStateCount;

        public Button BrowseExcelButton => buttonBrowse;

        public Button ImportVariablesButton => buttonImportVariables;

        public Button CreateStatesButton => buttonCreateStates;

        public string SelectedSheetName => comboBoxSheet.SelectedItem as string ?? string.Empty;

        public string SelectedTemplateStateName => comboBoxTemplateState.SelectedItem as string ?? string.Empty;

        public int RequestedStateCount => decimal.ToInt32(numericStateCount.Value);

        public void SetImportEnabled(bool enabled)
        {
            buttonImportVariables.Enabled = enabled;
        }

        private void labelTemplateState_Click(object sender, EventArgs e)
        {
        }

        private void ApplyCaptions()
        {
            Text = "Mimic-M";
            groupBoxSource.Text = "Источник данных";
            labelExcel.Text = "Excel-файл";
            labelSheet.Text = "Лист Excel";
            buttonBrowse.Text = "Обзор";
            groupBoxCreateMode.Text = "Режим создания состояний";
            labelTemplateState.Text = "Шаблонное состояние";
            labelStateCount.Text = "Количество состояний";
            buttonImportVariables.Text = "Импорт переменных";
            buttonCreateStates.Text = "Создать состояния";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            groupBoxSource = new GroupBox();
            buttonBrowse = new Button();
            comboBoxSheet = new ComboBox();
            textBoxExcel = new TextBox();
            labelSheet = new Label();
            labelExcel = new Label();
            groupBoxCreateMode = new GroupBox();
            numericStateCount = new NumericUpDown();
            comboBoxTemplateState = new ComboBox();
            labelStateCount = new Label();
            labelTemplateState = new Label();
            buttonCreateStates = new Button();
            buttonImportVariables = new Button();
            groupBoxSource.SuspendLayout();
            groupBoxCreateMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericStateCount).BeginInit();
            SuspendLayout();
            // 
            // groupBoxSource
            // 
            groupBoxSource.Controls.Add(buttonBrowse);
            groupBoxSource.Controls.Add(comboBoxSheet);
            groupBoxSource.Controls.Add(textBoxExcel);
            groupBoxSource.Controls.Add(labelSheet);
            groupBoxSource.Controls.Add(labelExcel);
            groupBoxSource.Location = new System.Drawing.Point(16, 16);
            groupBoxSource.Margin = new Padding(4);
            groupBoxSource.Name = "groupBoxSource";
            groupBoxSource.Padding = new Padding(4);
            groupBoxSource.Size = new System.Drawing.Size(576, 120);
            groupBoxSource.TabIndex = 1;
            groupBoxSource.TabStop = false;
            groupBoxSource.Text = "Источник данных";
            // 
            // buttonBrowse
            // 
            buttonBrowse.Location = new System.Drawing.Point(456, 40);
            buttonBrowse.Margin = new Padding(4);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new System.Drawing.Size(100, 24);
            buttonBrowse.TabIndex = 4;
            buttonBrowse.Text = "Обзор";
            buttonBrowse.UseVisualStyleBackColor = true;
            // 
            // comboBoxSheet
            // 
            comboBoxSheet.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxSheet.FormattingEnabled = true;
            comboBoxSheet.Location = new System.Drawing.Point(136, 80);
            comboBoxSheet.Margin = new Padding(4);
            comboBoxSheet.Name = "comboBoxSheet";
            comboBoxSheet.Size = new System.Drawing.Size(304, 24);
            comboBoxSheet.TabIndex = 3;
            // 
            // textBoxExcel
            // 
            textBoxExcel.Location = new System.Drawing.Point(136, 40);
            textBoxExcel.Margin = new Padding(4);
            textBoxExcel.Name = "textBoxExcel";
            textBoxExcel.Size = new System.Drawing.Size(304, 22);
            textBoxExcel.TabIndex = 2;
            // 
            // labelSheet
            // 
            labelSheet.AutoSize = true;
            labelSheet.Location = new System.Drawing.Point(16, 80);
            labelSheet.Margin = new Padding(4, 0, 4, 0);
            labelSheet.Name = "labelSheet";
            labelSheet.Size = new System.Drawing.Size(74, 16);
            labelSheet.TabIndex = 1;
            labelSheet.Text = "Лист Excel";
            // 
            // labelExcel
            // 
            labelExcel.AutoSize = true;
            labelExcel.Location = new System.Drawing.Point(16, 40);
            labelExcel.Margin = new Padding(4, 0, 4, 0);
            labelExcel.Name = "labelExcel";
            labelExcel.Size = new System.Drawing.Size(79, 16);
            labelExcel.TabIndex = 0;
            labelExcel.Text = "Excel-файл";
            // 
            // groupBoxCreateMode
            // 
            groupBoxCreateMode.Controls.Add(numericStateCount);
            groupBoxCreateMode.Controls.Add(comboBoxTemplateState);
            groupBoxCreateMode.Controls.Add(labelStateCount);
            groupBoxCreateMode.Controls.Add(labelTemplateState);
            groupBoxCreateMode.Location = new System.Drawing.Point(16, 144);
            groupBoxCreateMode.Margin = new Padding(4);
            groupBoxCreateMode.Name = "groupBoxCreateMode";
            groupBoxCreateMode.Padding = new Padding(4);
            groupBoxCreateMode.Size = new System.Drawing.Size(576, 120);
            groupBoxCreateMode.TabIndex = 27;
            groupBoxCreateMode.TabStop = false;
            groupBoxCreateMode.Text = "Режим создания состояний";
            // 
            // numericStateCount
            // 
            numericStateCount.Location = new System.Drawing.Point(184, 80);
            numericStateCount.Margin = new Padding(4);
            numericStateCount.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            numericStateCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericStateCount.Name = "numericStateCount";
            numericStateCount.Size = new System.Drawing.Size(104, 22);
            numericStateCount.TabIndex = 28;
            numericStateCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // comboBoxTemplateState
            // 
            comboBoxTemplateState.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxTemplateState.FormattingEnabled = true;
            comboBoxTemplateState.Location = new System.Drawing.Point(184, 40);
            comboBoxTemplateState.Margin = new Padding(4);
            comboBoxTemplateState.Name = "comboBoxTemplateState";
            comboBoxTemplateState.Size = new System.Drawing.Size(256, 24);
            comboBoxTemplateState.TabIndex = 3;
            // 
            // labelStateCount
            // 
            labelStateCount.AutoSize = true;
            labelStateCount.Location = new System.Drawing.Point(16, 80);
            labelStateCount.Margin = new Padding(4, 0, 4, 0);
            labelStateCount.Name = "labelStateCount";
            labelStateCount.Size = new System.Drawing.Size(156, 16);
            labelStateCount.TabIndex = 1;
            labelStateCount.Text = "Количество состояний";
            // 
            // labelTemplateState
            // 
            labelTemplateState.AutoSize = true;
            labelTemplateState.Location = new System.Drawing.Point(16, 40);
            labelTemplateState.Margin = new Padding(4, 0, 4, 0);
            labelTemplateState.Name = "labelTemplateState";
            labelTemplateState.Size = new System.Drawing.Size(153, 16);
            labelTemplateState.TabIndex = 0;
            labelTemplateState.Text = "Шаблонное состояние";
            labelTemplateState.Click += labelTemplateState_Click;
            // 
            // buttonCreateStates
            // 
            buttonCreateStates.Location = new System.Drawing.Point(384, 272);
            buttonCreateStates.Margin = new Padding(4);
            buttonCreateStates.Name = "buttonCreateStates";
            buttonCreateStates.Size = new System.Drawing.Size(192, 28);
            buttonCreateStates.TabIndex = 30;
            buttonCreateStates.Text = "Создать состояния";
            buttonCreateStates.UseVisualStyleBackColor = true;
            // 
            // buttonImportVariables
            // 
            buttonImportVariables.Location = new System.Drawing.Point(32, 272);
            buttonImportVariables.Margin = new Padding(4);
            buttonImportVariables.Name = "buttonImportVariables";
            buttonImportVariables.Size = new System.Drawing.Size(192, 28);
            buttonImportVariables.TabIndex = 31;
            buttonImportVariables.Text = "Импорт переменных";
            buttonImportVariables.UseVisualStyleBackColor = true;
            // 
            // MimicModelDraftForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(606, 321);
            Controls.Add(buttonImportVariables);
            Controls.Add(buttonCreateStates);
            Controls.Add(groupBoxCreateMode);
            Controls.Add(groupBoxSource);
            Name = "MimicModelDraftForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Mimic-M Draft";
            groupBoxSource.ResumeLayout(false);
            groupBoxSource.PerformLayout();
            groupBoxCreateMode.ResumeLayout(false);
            groupBoxCreateMode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericStateCount).EndInit();
            ResumeLayout(false);
        }
    }
}
