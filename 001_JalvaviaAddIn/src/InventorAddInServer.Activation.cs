/*
 * Connects the add-in to Inventor on load and disconnects it on unload. Activate keeps the
 * application, listens for ribbon resets, creates the five button definitions with their execute
 * handlers, then builds the ribbon and sets the button state. Deactivate takes off each handler
 * whose owner exists and clears every field, leaving nothing pointing at Inventor objects. An
 * exception in Activate is logged and shown instead of reaching Inventor, and the buttons made
 * before it stay.
 */
using System;
using Inventor;
using Jalvavia.AddIn.Services;

namespace Jalvavia.AddIn
{
    public partial class InventorAddInServer
    {
        /// <summary>
        /// Inventor calls this when it loads the add-in: the five button definitions are created
        /// with their handlers, then the ribbon tabs are added and the licensed buttons enabled
        /// from the licence state.
        /// </summary>
        public void Activate(ApplicationAddInSite addInSiteObject, bool firstTime)
        {
            try
            {
                // Must come first: AddButton reads _application to reach the command manager.
                _application = addInSiteObject.Application;

                _uiEvents = _application.UserInterfaceManager.UserInterfaceEvents;
                _uiEvents.OnResetRibbonInterface += UiEvents_OnResetRibbonInterface;

                // Each definition is kept in a field so Deactivate can take off its handler.
                _picassoButton = AddButton(PicassoDisplayName, PicassoInternalName, PicassoDescription, RibbonIconFactory.CreatePicassoSmallIcon, RibbonIconFactory.CreatePicassoLargeIcon);
                _picassoButton.OnExecute += PicassoButton_OnExecute;

                _scribeButton = AddButton(ScribeDisplayName, ScribeInternalName, ScribeDescription, RibbonIconFactory.CreateScribeSmallIcon, RibbonIconFactory.CreateScribeLargeIcon);
                _scribeButton.OnExecute += ScribeButton_OnExecute;

                _mimicDrawingButton = AddButton(MimicDrawingDisplayName, MimicDrawingInternalName, MimicDrawingDescription, RibbonIconFactory.CreateSheetCopySmallIcon, RibbonIconFactory.CreateSheetCopyLargeIcon);
                _mimicDrawingButton.OnExecute += MimicDrawingButton_OnExecute;

                // Both Mimic buttons share the sheet-copy icons; their internal names keep them
                // apart.
                _mimicModelButton = AddButton(MimicModelDisplayName, MimicModelInternalName, MimicModelDescription, RibbonIconFactory.CreateSheetCopySmallIcon, RibbonIconFactory.CreateSheetCopyLargeIcon);
                _mimicModelButton.OnExecute += MimicModelButton_OnExecute;

                _licenseButton = AddButton(LicenseDisplayName, LicenseInternalName, LicenseDescription, RibbonIconFactory.CreateLicenseSmallIcon, RibbonIconFactory.CreateLicenseLargeIcon);
                _licenseButton.OnExecute += LicenseButton_OnExecute;

                // Runs after all five definitions exist, then the ribbon state is set.
                AddJalvaviaUi();
                RefreshRibbonState(false);
            }
            catch (Exception ex)
            {
                // A failure part-way leaves the later button fields null, which Deactivate allows
                // for.
                LogException("Activate", ex);
                ShowException(ex);
            }
        }

        /// <summary>
        /// Inventor calls this when it unloads the add-in: every handler is taken off and every
        /// host object let go.
        /// </summary>
        public void Deactivate()
        {
            // Each check covers an Activate that stopped before that field was set.
            if (_uiEvents != null)
            {
                _uiEvents.OnResetRibbonInterface -= UiEvents_OnResetRibbonInterface;
            }

            if (_picassoButton != null)
            {
                _picassoButton.OnExecute -= PicassoButton_OnExecute;
            }

            if (_scribeButton != null)
            {
                _scribeButton.OnExecute -= ScribeButton_OnExecute;
            }

            if (_mimicDrawingButton != null)
            {
                _mimicDrawingButton.OnExecute -= MimicDrawingButton_OnExecute;
            }

            if (_mimicModelButton != null)
            {
                _mimicModelButton.OnExecute -= MimicModelButton_OnExecute;
            }

            if (_licenseButton != null)
            {
                _licenseButton.OnExecute -= LicenseButton_OnExecute;
            }

            // Fields are cleared only after the handlers are off, so no handler stays attached to
            // a definition this object has let go.
            _uiEvents = null;
            _picassoButton = null;
            _scribeButton = null;
            _mimicDrawingButton = null;
            _mimicModelButton = null;
            _licenseButton = null;
            _application = null;
        }

        private ButtonDefinition AddButton(string displayName, string internalName, string description, Func<object> createSmallIcon, Func<object> createLargeIcon)
        {
            // The description serves both as description and tooltip; a null icon from
            // TryCreateIcon is passed on as is, and the caption always shows.
            return _application.CommandManager.ControlDefinitions.AddButtonDefinition(
                displayName,
                internalName,
                CommandTypesEnum.kNonShapeEditCmdType,
                AddInGuid,
                description,
                description,
                TryCreateIcon(internalName, createSmallIcon),
                TryCreateIcon(internalName, createLargeIcon),
                ButtonDisplayEnum.kAlwaysDisplayText);
        }

        /// <summary>
        /// The icon conversion is missing on some runtimes; an icon that cannot be made is logged
        /// and left out, so the button still comes.
        /// </summary>
        private static object TryCreateIcon(string internalName, Func<object> createIcon)
        {
            try
            {
                // Any exception, not only a missing conversion, gives null here.
                return createIcon();
            }
            catch (Exception ex)
            {
                LogException("Icon " + internalName, ex);
                return null;
            }
        }
    }
}
