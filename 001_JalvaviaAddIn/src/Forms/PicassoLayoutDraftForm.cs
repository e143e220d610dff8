/*
 * Empty form that only sets its window caption and adds no controls.
 */
namespace Jalvavia.AddIn.Forms
{
    public sealed class PicassoLayoutDraftForm : System.Windows.Forms.Form
    {
        public PicassoLayoutDraftForm()
        {
            Text = "Picasso Layout Draft";
        }
    }
}
