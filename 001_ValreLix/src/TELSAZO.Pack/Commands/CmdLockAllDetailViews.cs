/*
 * Locks the projection of every detail view on every page layout in the document from a hidden
 * command that requires EULA acceptance and a valid license. It then prints how many details it
 * locked and how many were already locked. Changes are committed for each detail as soon as that
 * detail is locked.
 */
namespace TELSAZO.Pack.Commands
{
    using System;
    using TELSAZO.Pack.Extensions;
    using TELSAZO.Pack.Language;
    using Rhino.DocObjects;
    using Rhino.Input;
    using Rhino.UI;
    using TELSAZO.Pack.UI;

    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
    public class CmdLockAllDetailViews : Rhino.Commands.Command
    {
        private static CmdLockAllDetailViews _instance;

        public CmdLockAllDetailViews()
        {
            _instance = this;
        }

        public static CmdLockAllDetailViews Instance
        {
            get { return _instance; }
        }

        #region Rhino Command Methods

        public override string EnglishName
        {
            get
            {
                return "DLPKLockAllDetailViews";
            }
        }

        protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            try
            {
                if (false == TELSAZO.Licensing.EULAManagement.EnsureUserHasAcceptedEULA(PlugIn))
                    return Rhino.Commands.Result.Failure;

                if (false == Licensing.LicenseSpringLicensing.IsValid)
                {
                    Rhino.RhinoApp.WriteLine(Strings.LicenseNotValid);
                    return Rhino.Commands.Result.Failure;
                }

                return CommandLogic(doc, mode);
            }
            catch (Exception ex)
            {
                EtoSupport.Show(doc, ex);
                return Rhino.Commands.Result.Failure;
            }
        }
        #endregion

        protected Rhino.Commands.Result CommandLogic(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // Two counters feed the summary: details this run switched to locked, and details
            // found already locked. With three details of which one is locked, the message gets 2
            // and 1. A document with no layouts gets 0 and 0 and still returns Success.
            int already_locked = 0;
            int count = 0;
            foreach (var pageView in doc.Views.GetPageViews())
                foreach (var detailView in pageView.GetDetailViews())
                {
                    if (detailView.DetailGeometry.IsProjectionLocked == false)
                    {
                        count += 1;
                        // Changes to DetailGeometry reach the document only through CommitChanges.
                        // CommitViewportChanges follows it for the viewport side, and both run for
                        // each detail that changed.
                        detailView.DetailGeometry.IsProjectionLocked = true;
                        detailView.CommitChanges();
                        detailView.CommitViewportChanges();
                    }
                    else already_locked += 1;
                }

            // The count of newly locked details fills placeholder {0} of the localized format
            // string, and the already-locked count fills {1}.
            Rhino.RhinoApp.WriteLine(String.Format(Strings.LockedDetailViews, count, already_locked));

            return Rhino.Commands.Result.Success;
        }
    }
}
