/*
 * Runs one penalty operation against a single account, bill or line item inside a modal popup. The
 * caller picks the InitView overload that matches its target. That overload saves the item and its
 * mode to state, and the shared InitView then saves the run type and date and opens the popup
 * titled by run type. When the popup loads, InitialLoad copies the saved state into the penalty
 * component that SetDefaultValues registered. For ManualProjected runs it waits for
 * OnClickProjectPenalty; for any other run type it hides the projection controls and processes the
 * penalty at once. OnClose hands the run type back to the caller, and CleanUpStateSettings clears
 * the four state keys.
 */
using System;
using Welririx.UI.Web;
using Welririx.ServerControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    public class PenaltyRunOneOffApplet : ChildVisualApplet
    {
        #region Private Constants

        /// <summary>
        /// Key under which the penalty component is registered in CompList; every method fetches
        /// the component back by this key, so it must match the one used in SetDefaultValues.
        /// </summary>
        private const string m_PENALTY = "Penalty";
        /// <summary>
        /// Moniker handed to NewComponent to create the penalty component.
        /// </summary>
        private const string m_PENALTY_Moniker = "Welririx.Billing.Penalty";
        private const string m_BILLING_ProductFamily = "Billing";
        private const string m_OneOffPenaltyPopupPage = "PenaltyRunOneOff.aspx";

        private const string m_NAVBAR_ControlId = "nbProjectedRun"; //HNSC-1517-18763
        /// <summary>
        /// Passed raw to CmdSetInternalButtonDisabled, while the projected-date and success ids go
        /// through GetDecoratedName before use.
        /// </summary>
        private const string m_PROJECTBUTTON_ControlId = "btnProject"; //HNSC-1517-18763
        private const string m_PROJECTEDDATE_ControlId = "ebProjectedDate"; //HNSC-1517-18763
        private const string m_SUCCESS_ControlId = "ebSuccess"; //HNSC-1517-18763

        /// <summary>
        /// Serves both as the commit number written to the component and as a key threshold: a
        /// reversal key of 1 or less means no previous run was found, and a penalty key must exceed
        /// 1 before it is reloaded.
        /// </summary>
        private const int m_ONE = 1;

        #endregion

        #region Private State Variables

        /// <summary>
        /// State keys: SelectedKey holds the chosen item object, Mode its OneOffMode, Type the
        /// PenaltyRunType and Date the run date. LoadPenaltyObject and GetSetItemKey read all four.
        /// </summary>
        private const string m_SVKEY = "SelectedKey";
        private const string m_SVONEOFFMODE = "Mode";
        private const string m_SVRUNTYPE = "Type";
        private const string m_SVRUNDATE = "Date";

        #endregion

        /// <summary>
        /// The numeric values matter, because LoadPenaltyObject converts the stored mode to int and
        /// passes it to GetLatestRunByType. For example, Bill sends 3, so renumbering changes what
        /// that lookup receives.
        /// </summary>
        public enum OneOffMode
        {
            Account = 2,
            Bill = 3,
            LineItem = 4
        }

        #region Override Methods

        #region PageUrl
        /// <summary>
        /// Points to PenaltyRunOneOff.aspx to display UI.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                // Combines the applet's PagePath with the popup page name, separated by a slash.
                return this.PagePath + "/" + m_OneOffPenaltyPopupPage;
            }
        }
        #endregion

        #region SetDefaultValues()
        /// <summary>
        /// Sets page validation to none and create penalty comp.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            // Result values accumulate with +=, so a base failure leaves IsSuccess false and skips
            // creating the component below.
            result += base.SetDefaultValues();

            // Validation is turned off even when the base defaults failed, because this line sits
            // outside the success check.
            base.PageValidationMode = PageValidationMode.None;

            // set up the Penalty component
            if (result.IsSuccess)
            {
                // The as cast yields null when NewComponent returns nothing or an object that is
                // not IPenalty, and both cases fall to the error branch.
                IPenalty objPenalty = NewComponent(m_PENALTY_Moniker, CurrentUser) as IPenalty;

                if (objPenalty != null)
                {
                    // Registration here is what later CompList.GetByID lookups depend on; without
                    // it each method takes its null-component path.
                    CompList.Add(objPenalty, m_PENALTY);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                        "Penalty Run component is null in SetDefaultValues");
                }
            }
            return result;
        }
        #endregion

        #region CleanUpStateSettings()
        /// <summary>
        /// Clears state value m_SVKEY, m_SVRUNTYPE.
        /// </summary>
        protected override void CleanUpStateSettings()
        {   
            // Clears every key InitView and its overloads saved, before the base cleanup runs.
            ClearStateValue(m_SVKEY);
            ClearStateValue(m_SVONEOFFMODE);
            ClearStateValue(m_SVRUNTYPE);
            ClearStateValue(m_SVRUNDATE);

            base.CleanUpStateSettings();
        }
        #endregion

        #endregion

        #region Public Methods

        #region InitView()
        /// <summary>
        /// Initializes view with Account parameters.
        /// </summary>
        /// <param name="p_objAccount">IAccount</param>
        /// <param name="p_eRunType">PenaltyRunType</param>
        /// <param name="p_dtRunDate">DateTime</param>
        /// <returns>Result</returns>
        public Result InitView(IAccount p_objAccount, PenaltyRunType p_eRunType, DateTime p_dtRunDate)
        {
            Result result = Result.Success;

            if (p_objAccount != null)
            {
                // The whole item object is stored, not its key. GetSetItemKey later casts it by
                // the saved mode, so item and mode must always be saved together.
                SaveStateValue(m_SVKEY, p_objAccount);
                SaveStateValue(m_SVONEOFFMODE, OneOffMode.Account);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Account object is NULL One Off Penalty Run.");
                // Returning early skips the shared InitView, so no run type or date is saved and
                // no popup opens for a null account.
                return result;
            }

            if (result.IsSuccess)
            {
                result += InitView(p_eRunType, p_dtRunDate);
            }

            return result;
        }
        #endregion

        #region InitView()
        /// <summary>
        /// Initializes view with Bill parameters.
        /// </summary>
        /// <param name="p_objBill">IBill</param>
        /// <param name="p_eRunType">PenaltyRunType</param>
        /// <param name="p_dtRunDate">DateTime</param>
        /// <returns>Result</returns>
        public Result InitView(IBill p_objBill, PenaltyRunType p_eRunType, DateTime p_dtRunDate)
        {
            Result result = Result.Success;

            if (p_objBill != null)
            {
                // Same pairing as the account case: the bill object and the Bill mode travel
                // together in state.
                SaveStateValue(m_SVKEY, p_objBill);
                SaveStateValue(m_SVONEOFFMODE, OneOffMode.Bill);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Bill object is NULL One Off Penalty Run.");
                // A null bill stops here, before any window opens.
                return result;
            }

            if (result.IsSuccess)
            {
                result += InitView(p_eRunType, p_dtRunDate);
            }

            return result;
        }
        #endregion

        #region InitView()
        /// <summary>
        /// Initializes view with LineItem parameters.
        /// </summary>
        /// <param name="p_objLineItem">ILineItem</param>
        /// <param name="p_eRunType">PenaltyRunType</param>
        /// <param name="p_dtRunDate">DateTime</param>
        /// <returns>Result</returns>
        public Result InitView(ILineItem p_objLineItem, PenaltyRunType p_eRunType, DateTime p_dtRunDate)
        {
            Result result = Result.Success;

            if (p_objLineItem != null)
            {
                // The line item is stored with LineItem mode; GetSetItemKey reads its key as a
                // long without narrowing.
                SaveStateValue(m_SVKEY, p_objLineItem);
                SaveStateValue(m_SVONEOFFMODE, OneOffMode.LineItem);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Line Item object is NULL One Off Penalty Run.");
                // A null line item stops here, before any window opens.
                return result;
            }

            if (result.IsSuccess)
            {
                result += InitView(p_eRunType, p_dtRunDate);
            }

            return result;
        }
        #endregion

        #region InitView()
        /// <summary>
        /// Initializes view with RunType parameters.
        /// </summary>
        /// <param name="p_eRunType">PenaltyRunType</param>
        /// <param name="p_dtRunDate">DateTime</param>
        /// <returns>Result</returns>
        public Result InitView(PenaltyRunType p_eRunType, DateTime p_dtRunDate)
        {
            Result result = Result.Success;

            // Save State Vars.
            SaveStateValue(m_SVRUNTYPE, p_eRunType);
            // Type and date must be in state before the popup opens, because InitialLoad on the
            // popup page reads them through LoadPenaltyObject.
            SaveStateValue(m_SVRUNDATE, p_dtRunDate);
            
            if (result.IsSuccess)
            {
                string title = NullDefault.StringDefault;

                // Only the window title depends on run type here. For example, Waive gives "Waive
                // Penalty Run", and any type other than ManualProjected or Waive gives "One-Off
                // Penalty Run".
                switch (p_eRunType)
                {
                    case PenaltyRunType.ManualProjected:
                        title = "Project Penalty";
                        break;
                    case PenaltyRunType.Waive:
                        title = "Waive Penalty Run";
                        break;
                    default:
                        title = "One-Off Penalty Run";
                        break;
                }

                // Opens the popup at 450 by 286 with the chosen title.
                result += OpenModalWindow(PageUrl, 450, 286, title);
            }

            return result;
        }
        #endregion

        #region InitialLoad()
        /// <summary>
        /// Visits applet to set up controls.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                // The success box starts hidden; only DisplaySuccessMessage makes it visible after
                // a run is processed.
                result += SetControlAttribute(GetDecoratedName(m_SUCCESS_ControlId), "Visible", false);

                // When the component is missing, the method falls through and returns the base
                // result without adding an error.
                IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

                if (objPenalty != null)
                {
                    result += LoadPenaltyObject();

                    // ManualProjected runs are loaded but not processed, so the user can act
                    // through the Project button. Every other type hides the projection controls
                    // and processes immediately on first load.
                    if (result.IsSuccess && objPenalty.RunType != PenaltyRunType.ManualProjected)
                    {
                        result += HideProjected();

                        if (result.IsSuccess)
                        {
                            result += GenerateOneOffPenalty();
                        }
                    }
                    return result;
                }
            }

            return result;
        }
        #endregion

        #region OnClose()
        /// <summary>
        /// Closes modal window sending run type object.
        /// </summary>
        /// <returns>Result</returns>
        public Result OnClose()
        {
            Result result = Result.Success;

            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            if (objPenalty != null)
            {
                // Passes the component's current run type back through CloseModalView. If the
                // component is missing, no close happens and Success is returned.
                result += CloseModalView(true, objPenalty.RunType);
            }

            return result;
        }
        #endregion

        #region OnClickProjectPenalty()
        /// <summary>
        /// Calls GenerateOneOffPenalty to start processing projections.
        /// </summary>
        /// <returns>Result</returns>
        public Result OnClickProjectPenalty()
        {
            Result result = Result.Success;
            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            // When page validation fails, nothing is loaded or processed and the method still
            // returns Success.
            if (objPenalty != null && ValidatePageControls())
            {
                // The component's RunDate is captured before LoadPenaltyObject overwrites it with
                // the saved state date. It is written back afterwards, so the projection uses the
                // date the component held at click time.
                DateTime dtRunDate = objPenalty.RunDate;
                result += LoadPenaltyObject();

                if (result.IsSuccess)
                {
                    objPenalty.RunDate = dtRunDate;
                    result += GenerateOneOffPenalty();
                }
            }

            return result;
        }
        #endregion

        #endregion

        #region Private Methods
        
        #region LoadPenaltyObject()
        /// <summary>
        /// Sets Penalty component properties.
        /// </summary>
        /// <returns>Result</returns>
        private Result LoadPenaltyObject()
        {
            Result result = Result.Success;
            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            if (objPenalty != null)
            {
                // Both values come back as object. InitView must have saved them first: a null
                // date fails the DateTime unbox below, and a null type fails on ToString.
                object objPenaltyRunType = GetStateValue(m_SVRUNTYPE);
                object objPenaltyRunDate = GetStateValue(m_SVRUNDATE);

                // Each load resets the component's bookkeeping: commit number 1, the current user
                // as initiator, local DateTime.Now as initiation time and a zero run average.
                objPenalty.CommitNumber = m_ONE;
                objPenalty.InitiatedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                objPenalty.InitiatedDateTime = DateTime.Now;
                objPenalty.RunAverage = 0d;
                objPenalty.RunDate = (DateTime)objPenaltyRunDate;
                // Round-trips the saved enum through its name. For example, a stored Waive becomes
                // "Waive" and parses back to PenaltyRunType.Waive.
                objPenalty.RunType = (PenaltyRunType)Enum.Parse(typeof(PenaltyRunType), objPenaltyRunType.ToString());
                // Copies the selected item's key onto the component before any waive lookup, which
                // relies on the component being loaded first.
                result += GetSetItemKey();

                if (result.IsSuccess && objPenalty.RunType == PenaltyRunType.Waive)
                {
                    // For waive runs, fetches the latest earlier run for the saved mode as an int,
                    // e.g. Account sends 2.
                    result += objPenalty.GetLatestRunByType(Converter.CastToInt(GetStateValue(m_SVONEOFFMODE)));

                    // A reversal key of 1 or less counts as no run to waive. The error is added to
                    // the result, and the method still returns normally.
                    if (objPenalty.ReversalOfRun.PenaltyKey <= m_ONE)
                    {
                        result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                            "No previous penalty run found for selection. It may be possible penalty run type is" +
                            " different than reversal run type. Type being P-enalty run, O-ne off, R-eversal.");
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Penalty component is null in LoadPenaltyObject()");
            }

            return result;
        }
        #endregion

        #region GetSetItemKey()
        private Result GetSetItemKey()
        {
            Result result = Result.Success;
            long lKey = NullDefault.LongDefault;
            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            if (objPenalty != null)
            {
                // The mode unboxes back to OneOffMode because the overloads saved it as that enum
                // type.
                object objOneOffMode = GetStateValue(m_SVONEOFFMODE);
                object objSelectedItem = GetStateValue(m_SVKEY);

                // A mode outside the three cases sets no key and still returns Success.
                switch ((OneOffMode)objOneOffMode)
                {
                    case OneOffMode.Account:
                        lKey = ((IAccount)objSelectedItem).AccountKey;
                        // Account and bill keys are cast to int for the component, while the
                        // line-item key is assigned as a long.
                        objPenalty.Account.AccountKey = (int)lKey;
                        break;
                    case OneOffMode.Bill:
                        lKey = ((IBill)objSelectedItem).BillKey;
                        objPenalty.Bill.BillKey = (int)lKey;
                        break;
                    case OneOffMode.LineItem:
                        lKey = ((ILineItem)objSelectedItem).LineItemKey;
                        objPenalty.LineItem.LineItemKey = lKey;
                        break;
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Penalty component is null in GetSetItemKey()");
                return result;
            }

            return result;
        }
        #endregion

        #region GenerateOneOffPenalty()
        /// <summary>
        /// Calls ProcessPenalty on Penalty component.
        /// </summary>
        /// <returns>Result</returns>
        private Result GenerateOneOffPenalty()
        {
            Result result = Result.Success;

            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            if (objPenalty != null)
            {
                // Processing runs against whatever LoadPenaltyObject last set on the component.
                result += objPenalty.ProcessPenalty();
                 
                if (result.IsSuccess)
                {
                    result += DisplaySuccessMessage();
                }
                else
                {
                    // A failed ProcessPenalty gets this generic error added alongside whatever
                    // errors it returned itself.
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "Unable to generate penalties in GenerateOneOffPenalty()");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Penalty component is null in GenerateOneOffPenalty()");
            }

            return result;
        }
        #endregion

        #region HideProjected()
        /// <summary>
        /// Hides controls when the Penalty Run Type is not projected.
        /// </summary>
        /// <returns>Result</returns>
        private Result HideProjected()
        {
            Result result = Result.Success;

            //btnProject
            result += Page.AddCommand(new CmdSetInternalButtonDisabled(m_PROJECTBUTTON_ControlId, true));

            //ebProjectedDate
            result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_PROJECTEDDATE_ControlId), "enabled", false));
            // The projected-date box is both disabled through a command and hidden through its
            // Visible attribute.
            result += SetControlAttribute(GetDecoratedName(m_PROJECTEDDATE_ControlId), "Visible", false);

            //ebSuccess
            EditBox ebSuccess = FindControl<EditBox>(m_SUCCESS_ControlId);
            if (ebSuccess != null)
            {
                ebSuccess.LabelText = "Penalty Amount:";
            }

            return result;
        }
        #endregion

        #region DisplaySuccessMessage
        /// <summary>
        /// Displays success message to be shown on popup window.
        /// </summary>
        /// <returns>Result</returns>
        private Result DisplaySuccessMessage()
        {
            Result result = Result.Success;
            IPenalty objPenalty = CompList.GetByID(m_PENALTY) as IPenalty;

            if (objPenalty != null)
            {
                // Reloads only when the key exceeds 1. For example, a key of 0 or 1 skips the
                // reload, but the success box is still shown.
                if (objPenalty.PenaltyKey > m_ONE)
                {
                    result += objPenalty.LoadByKey();
                }

                if (result.IsSuccess)
                {
                    // Reveals the success box that InitialLoad hid, now that processing succeeded.
                    result += SetControlAttribute(GetDecoratedName(m_SUCCESS_ControlId), "Visible", true);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
                    "Penalty component is null in DisplaySuccessMessage()");
            }

            return result;
        }
        #endregion

        #endregion

        #region Result Codes

        #region Applet Result Codes
        /// <summary>
        /// Numeric codes 0 through 3 passed into each Result this applet raises, naming the kind of
        /// failure.
        /// </summary>
        public struct ResultCodesApplet
        {
            #region REF: NULLComponent, 0
            public const long NULLComponent = 0L;
            #endregion

            #region REF: FAILEDLoad, 1
            public const long FAILEDLoad = 1L;
            #endregion

            #region REF: NOTFOUNDData, 2
            public const long NOTFOUNDData = 2L;
            #endregion

            #region REF: FAILEDOperation, 3
            public const long FAILEDOperation = 3L;
            #endregion

        }
        #endregion

        #endregion
    }
}
