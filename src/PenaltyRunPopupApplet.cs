using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Search;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Security;

namespace Welririx.Billing
{
	/// <summary>
	/// Summary description for PenaltyRunPopupApplet.
	/// </summary>
    public class PenaltyRunPopupApplet : SearchApplet
	{
        private const string m_BILLING_ProductFamily = "Billing";
        private const string m_SVPenaltyRunKey = "PenaltyRunKey";
        private const string m_PENALTYKEY_SEARCHPage = "PenaltyRunPopup.ascx";

        protected override string PageUrl
        {
            get
            {
                return PagePath + "/" + m_PENALTYKEY_SEARCHPage;
            }
        }

        /// <summary>
        /// The run key is cleared with the base state so a later popup is not still narrowed to an
        /// earlier run.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(m_SVPenaltyRunKey);
        }

        /// <summary>
        /// Overriden to perform an initial search on the penalty runs.  
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // The initial search runs only if base loading succeeded; a failed base result is
            // returned without searching.
            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                result += PerformInitialSearch();
            }

            return result;
        }

        /// <summary>
        /// Initialises the view, remembering the penalty run key if one is given.
        /// </summary>
        /// <param name="p_iPenaltyRunKey">Penalty run key.</param>
        /// <returns>Result</returns>
        public Result InitView(int p_iPenaltyRunKey)
        {
            Result result = Result.Success;
            
            // Only keys above the integer null default are stored; a null-default key leaves no
            // state, so every run is listed.
            if (p_iPenaltyRunKey > NullDefault.IntDefault)
            {
                SaveStateValue(m_SVPenaltyRunKey, p_iPenaltyRunKey);
            }

            // The title is set before base.InitView so the view is built with it.
            DefaultTitle = "Penalty Run";

            result += base.InitView(true, false, PageUrl);
            return result;
        }

        /// <summary>
        /// Conducts a search based on state values.
        /// </summary>
        /// <returns></returns>
        public Result PerformInitialSearch()
        {
            Result result = Result.Success;

            // check to see if the PenaltyRunKey state value has been set
            object penaltyRunKeyStateValue = GetStateValue(m_SVPenaltyRunKey);
            // A stored key filters on Penalty.PenaltyKey equal to that key, for example key 42
            // returns just run 42; with no key the unfiltered search returns all runs.
            if (penaltyRunKeyStateValue != null)
            {
                DBOperativeCollection filter = new DBOperativeCollection();
                // The state value comes back as an object and is cast to int here.
                filter.Add(new IDOperativeByCommonID(m_BILLING_ProductFamily,
                    "Penalty.PenaltyKey", ComparisonOperator.Equal,
                    Converter.CastToInt(penaltyRunKeyStateValue)));
                result += PerformSearch(filter, true);
            }
            else
            {
                result += PerformSearch();
            }
            return result;
        }
	}
}
