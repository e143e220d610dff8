/*
 * Blank placeholder form: InitializeComponent only creates the component container and sets font
 * scaling, an 800×450 client size and the title.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvavia.AddIn
{
    public class PicassoLayoutDraftForm : Form
    {
        private IContainer components;

        public PicassoLayoutDraftForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer container before the base form.
        /// </summary>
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
            components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "PicassoLayoutDraftForm";
        }
    }
}
