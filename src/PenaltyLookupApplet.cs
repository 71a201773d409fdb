/*
 * Runs the penalty run search screen on top of the base search applet, loading PenaltyLookup.ascx
 * as its view. On initial load it hides some navigation buttons and fills the run type dropdown.
 * Users with the Utility Billing license also get the cycle and route boxes enabled and Billing
 * Cycle and Route columns added to the grid. A search reads the route box and adds an exact route
 * filter when one is set. Two child popups, one for runs and one for routes, are opened from the
 * edit boxes, and their close callbacks write the chosen value back into the same box and focus
 * it.
 */
#region Using directives

using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Search;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;

#endregion

namespace Welririx.Billing
{
    public class PenaltyLookupApplet : SearchApplet
    {
        #region Private Members

        /// <summary>
        /// Class names of the child applets opened by OnClickPenaltyRunPopup and OnClickRoutePopup;
        /// CallChildApplet gets them as strings, so renaming either class means changing these too.
        /// </summary>
        private const string m_PENALTYRUN_SEARCHApplet = "Welririx.Billing.PenaltyRunPopupApplet";
        private const string m_ROUTE_SEARCHApplet = "Welririx.Billing.PenaltyRoutePopupApplet";
        /// <summary>
        /// Product family passed with the route filter built in PerformSearch.
        /// </summary>
        private const string sPRODUCTFAMILY = "Billing";
        //
        // Page Name
        //
        private const string m_Penalty_LOOKUPPage = "PenaltyLookup.ascx";
        /// <summary>
        /// ID of the navigation bar whose buttons SetNavBarButtonsOnLoad adjusts.
        /// </summary>
        private const string m_DEFAULT_NAVIGATION_BAR = "SearchDefaultNavBar";
        //
        // Controls
        //
        private const string m_PENALTYRUNTYPEDropDownBox = "ddbPenaltyRunType";
        /// <summary>
        /// Edit box IDs, read and written through the *ControlValueContaining helpers and, in
        /// PopulatePenalyRunType, found directly after prefixing with c_SearchEditPrefix.
        /// </summary>
        private const string m_ebRoute = "ebRoute";
        private const string m_ebCycle = "ebCycle";
        private const string m_ebPenaltyRun = "ebPenaltyRun";
        /// <summary>
        /// The grid is found by this ID as it stands, with no search prefix, unlike the dropdown
        /// and edit boxes.
        /// </summary>
        private const string m_PENALTYRUNGrid = "gdPenaltyRunResults";

        //
        // Result Codes
        //
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Every missing-control result in this class uses this code, always with
            /// ResultSeverity.Exception.
            /// </summary>
            public const long CONTROLNotFound = 0L;
        }
        #endregion Private Members

        #region Applet Overrides

        protected override string PageUrl
        {
            get
            {
                // Combines the base PagePath, a slash and the ascx name, which InitView passes on
                // as the view to load.
                return base.PagePath + "/" + m_Penalty_LOOKUPPage;
            }
        }

        // Initialize the View
        public override Result InitView()
        {
            Result res = Result.Success;

            res += base.InitView(false, this.PageUrl);  // Load the default view unless the base assigned the UCVS

            return res;
        }

        //Overriding the initial load from the base applet. Adding the disabled fields and adding the route column in the grid. 
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            // Each later step runs only while the accumulated result is still a success, so a
            // missing navigation bar also skips the dropdown and the license-gated setup.
            res += base.InitialLoad();

            if (res.IsSuccess)
            {
                res += SetNavBarButtonsOnLoad();
                if (res.IsSuccess)
                {
                    res += PopulatePenalyRunType();

                }

            }
            return res;
        }

        //Return From Applet 
        public Result ReturnToPenaltyLookup(params Object[] obj)
        {
            Result res = Result.Success;

            // The callback's arguments are ignored; the result of rerunning the search replaces
            // res rather than being added to it.
            res = PerformSearch();
            return res;
        }

        //Overriding the Perform Search from the base applet. call the base applet for the search result.
        public override Result PerformSearch()
        {
            Result res = Result.Success;
            // A null value means the route box was not found, which selects the else branch below.
            Object oRoute = GetControlValueContaining(m_ebRoute);
            if (oRoute != null)
            {
                String sRouteId = Converter.CastToString(oRoute);

                DBOperativeCollection dboCollection = new DBOperativeCollection();
                // Only a route value that differs from NullDefault.StringDefault adds a filter;
                // otherwise the empty collection still goes through PerformSearchAddingWhereOps.
                if (sRouteId != NullDefault.StringDefault)
                {
                    // Exact match on the penalty's route id, unlike the Like matching used inside
                    // the route popup.
                    dboCollection.Add(new IDOperativeByCommonID(PenaltyLookupApplet.sPRODUCTFAMILY, "Penalty.Route.RouteId", ComparisonOperator.Equals, sRouteId));
                }
                res += base.PerformSearchAddingWhereOps(dboCollection);
            }
            else
            {
                // Without the route box the unfiltered base search still runs, and a
                // CONTROLNotFound exception result is then added to whatever it returned.
                res += base.PerformSearch();
                //Control not found
                res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Unable to find control in PerformSearch().");
            }
            return res;
        }

        // Open a Penalty Run Search popup
        public Result OnClickPenaltyRunPopup()
        {
            Result res = Result.Success;
            Object oRunNo = GetControlValueContaining(m_ebPenaltyRun);

            if (oRunNo != null)
            {
                // The run box value, converted to int, goes to the child applet together with
                // OnClosePenaltyRunPopup as its close callback.
                res += CallChildApplet(PenaltyLookupApplet.m_PENALTYRUN_SEARCHApplet,
                                new EventDelegate(OnClosePenaltyRunPopup),
                                                Converter.CastToInt(oRunNo));
            }
            else
            {
                //Control not found
                res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Unable to find control in OnClickRunPopup().");
            }

            return res;
        }

        // Return the Penalty Run key
        public Result OnClosePenaltyRunPopup(params Object[] p_objPenaltyRun)
        {

            Result res = Result.Success;
            // Nothing changes unless the first argument is a GridState with at least one selected
            // row, so closing without a selection leaves the run box as it was.
            if (p_objPenaltyRun != null && p_objPenaltyRun.Length > 0)
            {
                GridState oGridState = p_objPenaltyRun[0] as GridState;
                if (oGridState != null && oGridState.SelectedRows.Count > 0)
                {
                    // The selected key itself becomes the run box value, and focus moves back to
                    // that box.
                    res += SetControlValueContaining(m_ebPenaltyRun, oGridState.SelectedKey);
                    res += Page.AddCommand(new CmdSetFocus(m_ebPenaltyRun));

                }
            }
            return res;
        }

        // Open a  Route Id Search popup
        public Result OnClickRoutePopup()
        {
            Result res = Result.Success;
            Object oRoute = GetControlValueContaining(m_ebRoute);

            if (oRoute != null)
            {
                String sRouteId = Converter.CastToString(oRoute);

                // Passes the route text and NullDefault.StringDefault as two strings, matching the
                // route id and cycle parameters of PenaltyRoutePopupApplet.InitView.
                res += CallChildApplet(PenaltyLookupApplet.m_ROUTE_SEARCHApplet,
                                new EventDelegate(OnCloseRoutePopup),
                                               sRouteId, NullDefault.StringDefault);
            }
            else
            {
                //Control not found
                res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Unable to find control in OnClickRoutePopup().");
            }

            return res;
        }

        //Return the Route Id Value.
        public Result OnCloseRoutePopup(params Object[] p_objAddressRoute)
        {
            Result res = Result.Success;
            if (p_objAddressRoute != null && p_objAddressRoute.Length > 0)
            {
                GridState oGridState = p_objAddressRoute[0] as GridState;
                if (oGridState != null && oGridState.SelectedRows.Count > 0)
                {
                    // Unlike the run popup, the value taken is the Route.RouteId cell of the first
                    // selected row, not the grid's selected key.
                    res += SetControlValueContaining(m_ebRoute, oGridState.SelectedRows[0].Cells["Route.RouteId"].Value);
                    res += Page.AddCommand(new CmdSetFocus(m_ebRoute));
                }
            }
            return res;
        }

        //Populate the Penalty Run type
        private Result PopulatePenalyRunType()
        {
            Result res = Result.Success;

            //
            // Penalty Run Type dropdown box
            //

            DropDownBox oDropDownBox = this.FindControl(SearchApplet.c_SearchComboPrefix + m_PENALTYRUNTYPEDropDownBox) as DropDownBox;
            if (oDropDownBox != null)
            {
                // Walks every member of PenaltyRunType by name and parses each back to its enum
                // value.
                foreach (string name in Enum.GetNames(typeof(PenaltyRunType)))
                {
                    PenaltyRunType pr = (PenaltyRunType)Enum.Parse(typeof(PenaltyRunType), name);

                    if (pr == PenaltyRunType.PenaltyCalculation)
                    {
                        // PenaltyCalculation is listed with a single space as its item value.
                        oDropDownBox.Items.Add(new DropDownItem(Converter.CastToString(pr), Converter.CastToString(' '), NullDefault.StringDefault));
                    }
                    else
                    {
                        // PenaltyEstimation and PenaltyReCalculation are left out of the dropdown.
                        if (pr == PenaltyRunType.PenaltyEstimation || pr == PenaltyRunType.PenaltyReCalculation)
                        {
                            continue;
                        }

                        // Other members use their numeric value cast to char, so the item value is
                        // a one-character string.
                        oDropDownBox.Items.Add(new DropDownItem(Converter.CastToString(pr), Converter.CastToString((char)pr), NullDefault.StringDefault));
                    }
                }
            }
            else
            {
                //Control not found
                res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Unable to find control in PopulatePenalyRunType().");
            }

            // Only with the Utility Billing license are the cycle and route boxes enabled and
            // their grid columns added; without it the dropdown setup is all that happens.
            if (res.IsSuccess && CurrentUser.HasLicense("Utility Billing"))
            {
                EditBox oEditBoxCycle = FindControl(c_SearchEditPrefix + m_ebCycle) as EditBox;
                if (oEditBoxCycle != null)
                {
                    oEditBoxCycle.Enabled = true;
                }
                else
                {
                    res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Cycle control not found in PopulatePenalyRunType().");
                }

                // Each license step is gated on the previous one succeeding, so a missing cycle
                // box also skips the route box and the grid columns.
                if (res.IsSuccess)
                {
                    EditBox oEditBoxRoute = FindControl(c_SearchEditPrefix + m_ebRoute) as EditBox;
                    if (oEditBoxRoute != null)
                    {
                        oEditBoxRoute.Enabled = true;
                    }
                    else
                    {
                        res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Route Id control not found in PopulatePenalyRunType().");
                    }
                }
                
                 if (res.IsSuccess)
                 {
                     Grid oGrid = FindControl(m_PENALTYRUNGrid) as Grid;

                     // A missing grid is passed over silently here, with no failure result added.
                     if (oGrid != null)
                     {
                         GridColumn oRouteColumn = new GridColumn();

                         oRouteColumn.Bind = "Penalty.Route.RouteId";
                         oRouteColumn.Moniker = "Welririx.Billing.Penalty";
                         oRouteColumn.Width = new System.Web.UI.WebControls.Unit(60);
                         oRouteColumn.ID = "gcRoute";
                         oRouteColumn.DisplayName = "Route";
                         GridColumn oCycleColumn = new GridColumn();

                         oCycleColumn.Bind = "Penalty.BillingCycle.Code";
                         oCycleColumn.Moniker = "Welririx.Billing.Penalty";
                         oCycleColumn.Width = new System.Web.UI.WebControls.Unit(76);
                         oCycleColumn.ID = "gcCycle";
                         oCycleColumn.DisplayName = "Billing Cycle";
                         // Cycle is inserted at index 4 first, so Route at index 5 lands right
                         // after it; swapping these lines would reverse their order.
                         oGrid.Columns.InsertAt(4, oCycleColumn);
                         oGrid.Columns.InsertAt(5, oRouteColumn);
                     }
                 }
                    
            }

            return res;

        }


        private Result SetNavBarButtonsOnLoad()
        {
            Result res = Result.Success;

            NavigationBar oNavBar = this.FindControl(m_DEFAULT_NAVIGATION_BAR) as NavigationBar;
            if (oNavBar != null)
            {
                // Every child of the navigation bar is handled as a Button.
                foreach (Button button in oNavBar.Controls)
                {
                    // Buttons are matched by ID suffix; select and print are hidden on this
                    // screen.
                    if ((button.ID.EndsWith("SearchSelectButton")) ||
                        (button.ID.EndsWith("SearchPrintButton")))
                    {
                        button.Visible = false;
                    }
                    if (Converter.CastToString(button.ID).EndsWith("SearchSearchButton"))
                    {
                        // The search button validates the page's controls before the search runs.
                        button.ValidatesPageControls = true;
                    }

                }
            }
            else
            {
                //Control not found
                res += new Result(this, ResultCodesApplet.CONTROLNotFound, ResultSeverity.Exception, "Navigation Bar not found in SetNavBarButtonsOnLoad()." );

            }
            return res;
        }

        #endregion Applet Overrides
    }
}
