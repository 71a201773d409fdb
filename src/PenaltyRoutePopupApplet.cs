/*
 * Opens the route search popup, filtering it in advance by route id and reading cycle when either
 * is given. Each non-empty value becomes a Like filter on the MeterManagement.Water route data,
 * and the filters go to the base InitView with the popup page; with neither, the base InitView
 * runs without filters.
 */
#region Using directives

using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Search;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Security;

#endregion

namespace Welririx.Billing
{
    public class PenaltyRoutePopupApplet : SearchApplet
    {
        protected override string PageUrl
        {
            get
            {
                return base.PagePath + "/PenaltyRoutePopup.ascx";
            }
        }


        //When called this will check the condition and decide based on the search filters given to return the route id and cycle and display the results on opening the popup.
        public Result InitView(String p_RouteId, String p_Cycle)
        {
            Result res = Result.Success;
            // Any non-empty value selects the filtered path; for example, route "R1" with an empty
            // cycle adds a single Like filter on Route.RouteId.
            if (p_Cycle.Length > 0 || p_RouteId.Length > 0)
            {
                DBOperativeCollection dboCollection = new DBOperativeCollection();
                if (p_RouteId.Length > 0)
                {
                    dboCollection.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.RouteId", ComparisonOperator.Like, p_RouteId));
                }
                if (p_Cycle.Length > 0)
                {
                    dboCollection.Add(new IDOperativeByCommonID("MeterManagement.Water", "Route.ReadingCycle.Code", ComparisonOperator.Like, p_Cycle));
                }
                res += base.InitView(true
                                    , true
                                    , this.PageUrl
                                    , dboCollection
                 );
            }
            else
            {
                // With both values empty, the base overload gets no filter collection and false as
                // its second flag.
                res += base.InitView(true, false, this.PageUrl);

            }
            return res;

        }
    }

}
