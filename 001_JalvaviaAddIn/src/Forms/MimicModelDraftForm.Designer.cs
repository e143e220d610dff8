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
        private GroupBox groupBox1;
        private ComboBox comboBox1;
        private Label label1;
        private Label label2;
        private NumericUpDown numericAnchorX;
        private Button button3;
        private Button button1;

        public MimicModelDraftForm()
        {
            InitializeComponent();
            AutoScaleMode = AutoScaleMode.None;
            ApplyCaptions();
        }

        public TextBox ExcelPathTextBox => textBoxExcel;

        public ComboBox SheetComboBox => comboBoxSheet;

        public ComboBox TemplateStateComboBox => comboBox1;

        public NumericUpDown StateCountNumeric => numericAnchorX;

        public Button BrowseExcelButton => buttonBrowse;

        public Button ImportVariablesButton => button1;

        public Button CreateStatesButton => button3;

        public string SelectedSheetName => comboBoxSheet.SelectedItem as string ?? string.Empty;

        public string SelectedTemplateStateName => comboBox1.SelectedItem as string ?? string.Empty;

        public int RequestedStateCount => decimal.ToInt32(numericAnchorX.Value);

        public void SetImportEnabled(bool enabled)
        {
            button1.Enabled = enabled;
        }

        private void label2_Click(object sender, EventArgs e)
        {
        }

        private void ApplyCaptions()
        {
            Text = "Mimic-M";
            groupBoxSource.Text = "Источник данных";
            labelExcel.Text = "Excel-файл";
            labelSheet.Text = "Лист Excel";
            buttonBrowse.Text = "Обзор";
            groupBox1.Text = "Режим создания состояний";
            label2.Text = "Шаблонное состояние";
            label1.Text = "Количество состояний";
            button1.Text = "Импорт переменных";
            button3.Text = "Создать состояния";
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
            groupBox1 = new GroupBox();
            numericAnchorX = new NumericUpDown();
            comboBox1 = new ComboBox();
            label1 = new Label();
            label2 = new Label();
            button3 = new Button();
            button1 = new Button();
            groupBoxSource.SuspendLayout();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numericAnchorX).BeginInit();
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
            // groupBox1
            // 
            groupBox1.Controls.Add(numericAnchorX);
            groupBox1.Controls.Add(comboBox1);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label2);
            groupBox1.Location = new System.Drawing.Point(16, 144);
            groupBox1.Margin = new Padding(4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(4);
            groupBox1.Size = new System.Drawing.Size(576, 120);
            groupBox1.TabIndex = 27;
            groupBox1.TabStop = false;
            groupBox1.Text = "Режим создания состояний";
            // 
            // numericAnchorX
            // 
            numericAnchorX.Location = new System.Drawing.Point(184, 80);
            numericAnchorX.Margin = new Padding(4);
            numericAnchorX.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
            numericAnchorX.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numericAnchorX.Name = "numericAnchorX";
            numericAnchorX.Size = new System.Drawing.Size(104, 22);
            numericAnchorX.TabIndex = 28;
            numericAnchorX.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // comboBox1
            // 
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.FormattingEnabled = true;
            comboBox1.Location = new System.Drawing.Point(184, 40);
            comboBox1.Margin = new Padding(4);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new System.Drawing.Size(256, 24);
            comboBox1.TabIndex = 3;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(16, 80);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(156, 16);
            label1.TabIndex = 1;
            label1.Text = "Количество состояний";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(16, 40);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(153, 16);
            label2.TabIndex = 0;
            label2.Text = "Шаблонное состояние";
            label2.Click += label2_Click;
            // 
            // button3
            // 
            button3.Location = new System.Drawing.Point(384, 272);
            button3.Margin = new Padding(4);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(192, 28);
            button3.TabIndex = 30;
            button3.Text = "Создать состояния";
            button3.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            button1.Location = new System.Drawing.Point(32, 272);
            button1.Margin = new Padding(4);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(192, 28);
            button1.TabIndex = 31;
            button1.Text = "Импорт переменных";
            button1.UseVisualStyleBackColor = true;
            // 
            // MimicModelDraftForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(606, 321);
            Controls.Add(button1);
            Controls.Add(button3);
            Controls.Add(groupBox1);
            Controls.Add(groupBoxSource);
            Name = "MimicModelDraftForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Mimic-M Draft";
            groupBoxSource.ResumeLayout(false);
            groupBoxSource.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numericAnchorX).EndInit();
            ResumeLayout(false);
        }
    }
}
