using Jalvavia.AddIn.Services;

namespace Jalvavia.AddIn.Forms
{
    public partial class PicassoStudioForm
    {
        private readonly Inventor.Application _application;
        private readonly JalvaviaRuntimeServices _services;

        public PicassoStudioForm(Inventor.Application application, JalvaviaRuntimeServices services)
            : this()
        {
            _application = application;
            _services = services;
        }
    }
}
