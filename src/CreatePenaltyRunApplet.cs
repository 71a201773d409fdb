/*
 * Runs a billing penalty run from a web applet: it collects the run's parameters on a create page,
 * schedules the run on a batch server, shows its progress while it runs, and switches to a summary
 * page once the batch reaches a final status. A single IPenalty component is created in
 * SetDefaultValues and stored in CompList under the "Penalty" key. Every handler fetches that same
 * component by the key, so they all share its state. The current page is kept in the CurrentPage
 * state value, and InitialLoad reads it to decide what to prepare. Refresh saves elapsed and
 * remaining time as state strings, which the progress and summary labels then read, so those
 * values must be calculated before they are displayed.
 */
using System;
using System.Collections;
using System.IO;
using Welririx.MeterManagement.Water;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Extensions;
using Welririx.Core.ServerApplication;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Resources;


namespace Welririx.Billing
{
  /// <summary>
  /// CreatePenaltyRunApplet is responsible for running Penalty processing in Utility Billing.
  /// </summary>
  public class CreatePenaltyRunApplet : Welririx.UI.Web.VisualApplet
  {
    #region Component Constants
    /// <summary>
    /// Key under which the penalty component is added to CompList and later fetched by every
    /// handler; changing it in one place breaks all lookups.
    /// </summary>
    private const string m_PENALTY = "Penalty";
    #endregion

    #region Moniker Constants
    /// <summary>
    /// Moniker given to NewComponent in SetDefaultValues to create the penalty component.
    /// </summary>
    private const string m_PENALTY_Moniker = "Welririx.Billing.Penalty";
    private const string m_BILLTYPES_Moniker = "Welririx.Billing.BillTypeCollection";
    private const string m_TASKLOG_Moniker = "Welririx.Core.BatchProcessing.TaskLog";
    private const string m_INFOVIEWERAPPLET_Moniker = "Welririx.Billing.PenaltyInfoviewerApplet";
    private const string m_BILLTYPEPOPUPAPPLET_Moniker = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
    private const string m_ROUTEPOPUPAPPLET_Moniker = "Welririx.Billing.BillRunRoutePopupApplet";
    /// <summary>
    /// Written into the scheduled task's Moniker in ScheduleAndRun. It holds the same value as the
    /// component moniker.
    /// </summary>
    private const string m_RUNMoniker = "Welririx.Billing.Penalty";
    #endregion

    #region Task Name Constants
    /// <summary>
    /// Node name handed to GetBillingBatchManagerConfigInfo. The returned table supplies the
    /// CommitNumber, ServerKey and TaskName used when scheduling.
    /// </summary>
    private const string m_TASKNAME_XMLNode = "CreatePenaltyRunInputs";
    private const string m_CONFIGFileName = @"\WelririxTaskRunner.exe.config";
    #endregion

    #region Page File Constants
    /// <summary>
    /// Create page. Also the value saved under CurrentPage, which InitialLoad compares against to
    /// decide what to set up.
    /// </summary>
    private const string m_PENALTY_Page = "/CreatePenaltyRunPage.aspx";
    /// <summary>
    /// Summary page, shown by RenderStatusTab once the run reaches a final status. Its path is also
    /// saved under CurrentPage.
    /// </summary>
    private const string m_SUMMARY_Page = "/PenaltySummary.aspx";
    #endregion

    #region Sub-View Constants
    /// <summary>
    /// Sub-view swapped into the schedule container when the create page loads.
    /// </summary>
    private const string m_PENALTYSCHEDULE_UC = "/PenaltySchedule.ascx";
    /// <summary>
    /// Sub-view swapped into the progress container after a run has been successfully submitted.
    /// </summary>
    private const string m_PENALTYPROGRESS_UC = "/PenaltyProgress.ascx";
    #endregion

    #region State Constants
    /// <summary>
    /// State keys for the formatted completion time, elapsed time, current page and time left. All
    /// four are cleared in CleanUpStateSettings.
    /// </summary>
    private const string m_COMPLETIONTIME_State = "CompletionTime";
    private const string m_ELAPSEDTIME_State = "ElapsedTime";
    private const string m_CURRENTPAGE_State = "CurrentPage";
    private const string m_TIMELEFT_State = "TimeLeft";
    #endregion

    #region Control ID Constants
    /// <summary>
    /// Names of the page and sub-UC navigation bars
    /// </summary>
    private const string m_NAVBAR_ControlId = "nbPenalty";

    /// <summary>
    /// Name of the progress control, used for initializing the progress bar
    /// </summary>
    private const string m_UCCPROGRESS_ControlId = "uccPenaltyProgress";

    /// <summary>
    /// Name of the penalty schedule UC, used for hiding and un-hiding the sub-UC containing the schedule UCs.
    /// </summary>
    private const string m_UCCSCHEDULE_ControlId = "uccPenaltySchedule";

    /// <summary>
    /// Names of the penalty batch parameter fields
    /// </summary>
    private const string m_BILLTYPE_ControlId = "ebBillType";
    /// <summary>
    /// Cycle box; focus moves here after a bill type is picked from the popup.
    /// </summary>
    private const string m_CYCLE_ControlId = "ebCycle";
    private const string m_ADDRESSROUTE_ControlId = "ebAddressRoute";
    private const string m_DESCRIPTION_ControlId = "ebDescription";
    private const string m_ACCOUNTGROUP_ControlId = "ebAccountGroup";
    private const string m_ACCOUNTSUBGROUP_ControlId = "ebAccountSubGroup";

    /// <summary>
    /// Start date and time box. It is read as the requested start when the run is scheduled for
    /// later, and is overwritten with the schedule's actual starting date after scheduling.
    /// </summary>
    private const string _STARTDATETIME_ControlId = "ebPenaltyStartDateTime";
    /// <summary>
    /// Name of the processing method control, used for setting the current date and time when the selection is switched to "Run Now".
    /// </summary>
    private const string _PROCESSMETHOD_ControlID = "rbProcessingMethod";

    /// <summary>
    /// Names of the labels in the progress sub-UC, used for setting their values.
    /// </summary>
    private const string m_ACCOUNTSPERMINUTE_ControlId = "lblAPM";
    /// <summary>
    /// Progress labels, written through SetControlValueContaining from the component's counts and
    /// the percentage worked out in CalculateRunningValues.
    /// </summary>
    private const string m_ACCOUNTSPROCESSED_ControlId = "lblProcessedAccountsNo";
    private const string m_TOTALACCOUNTS_ControlId = "lblTotalAccount";
    private const string m_ELAPSEDTIMESOFAR_ControlId = "lblElapsedTimeSoFar";
    private const string m_TIMELEFT_ControlId = "lblTimeLeft";
    private const string m_PERCENTPROGRESS_ControlId = "lblPercentageProgress";

    /// <summary>
    /// Names of the labels in the summary sub-UC, used for setting their values.
    /// </summary>
    private const string m_ELAPSEDTIME_ControlId = "lblElapsedTime";
    /// <summary>
    /// Summary label that shows the completion time saved by CalculateElapsedTime.
    /// </summary>
    private const string m_COMPLETIONTIME_ControlId = "lblCompletedTime";

    #endregion

    #region Local Variables
    /// <summary>
    /// Save hours and minutes as double
    /// </summary>
    public double m_dHours = NullDefault.DoubleDefault;
    /// <summary>
    /// Both fields are overwritten on every CalculateElapsedTime call, and hold the last hour and
    /// minute split of the elapsed time.
    /// </summary>
    public double m_dMinutes = NullDefault.DoubleDefault;

    private enum PenaltySchedule
    {
      Schedule = 1,
      Timeout = 2
    }

    #endregion

    #region Services
    #endregion

    #region Constructor

    public CreatePenaltyRunApplet()
    {
    }
    #endregion

    #region AppletResultCodes

    /// <summary>
    /// Numeric codes attached to the errors this applet adds to its Result, so callers can tell the
    /// kinds of failure apart.
    /// </summary>
    private struct AppletResultCodes
    {
      public const Int64 NULLComponent = 0;
      public const Int64 NOTFOUNDControl = 1;
      public const Int64 FAILGeneric = 2;
      public const Int64 EXCEPTIONSystem = 3;
      public const Int64 EXPIREDDateTime = 4;
      public const Int64 EXCEPTIONPenalty = 5;
      public const Int64 NOTFOUNDData = 6;
    }
    #endregion

    #region Page and Dialog Displays
    /// <summary>
    /// Get the page to be displayed on the client.
    /// </summary>
    protected override string PageUrl
    {
      get
      {
        // Builds the create page's full path from the base page path.
        return base.PagePath + m_PENALTY_Page;
      }
    }
    #endregion


    #region Initialize and Clean up
    /// <summary>
    /// Initialization of Components. This method instantiates the components that are needed in this applet.
    /// </summary>
    /// <returns>
    /// Its advisable that we check if a particular component already exists in the CompList before instantiating that component.
    /// </returns>
    protected override Welririx.Core.Result SetDefaultValues()
    {
      // Results are combined with +=, so a failure from the base defaults stops the penalty
      // component from being created.
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      l_Result += base.SetDefaultValues();

      if (l_Result.IsSuccess)
      {
        // The component is created for the current user; the as-cast yields null if the moniker
        // does not produce an IPenalty, and that case is reported as a NULLComponent error.
        IPenalty l_Penalty = NewComponent(m_PENALTY_Moniker, CurrentUser) as IPenalty;
        if (l_Penalty != null)
        {
          // Registered under m_PENALTY so every later handler can retrieve the same instance.
          CompList.Add(l_Penalty, m_PENALTY);
        }
        else
        {
          l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty Run component is null in SetDefaultValues");
        }
      }

      return l_Result;
    }

    /// <summary>
    /// method to override any state variables that should be cleared out when applet is revisited.
    /// </summary>
    protected override void CleanUpStateSettings()
    {
      // Clears the base state first, then the four applet keys, so a revisit does not show the
      // previous run's page, times or estimate.
      base.CleanUpStateSettings();
      ClearStateValue(m_COMPLETIONTIME_State);
      ClearStateValue(m_ELAPSEDTIME_State);
      ClearStateValue(m_CURRENTPAGE_State);
      ClearStateValue(m_TIMELEFT_State);
    }
    #endregion

    #region Logic

    public override Welririx.Core.Result InitView()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // CurrentPage is saved only if the view switch succeeded, so InitialLoad never prepares a
      // page that was not set.
      l_Result += base.SetViewPage(this.PageUrl);
      if (l_Result.IsSuccess)
        SaveStateValue(m_CURRENTPAGE_State, m_PENALTY_Page);

      return l_Result;
    }

    /// <summary>
    /// This method is called before the main controller is rendered.
    /// </summary>
    /// <returns>
    /// This method needs to be overridden in order to perform any additional initial load tasks. This can include
    /// activities such as setting control properties, limiting disabling/enabling controls, etc.
    /// </returns>
    protected override Welririx.Core.Result InitialLoad()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      l_Result += base.InitialLoad();

      if (l_Result.IsSuccess)
      {
        // Picks the setup branch from the saved page. Any other value, including an empty one,
        // does no page-specific setup.
        string l_CurrentPage = Converter.CastToString(GetStateValue(m_CURRENTPAGE_State));

        if (l_CurrentPage.Equals(m_PENALTY_Page))
        {
          UserControlContainer l_oUCCSchedule = base.FindControl(m_UCCSCHEDULE_ControlId) as UserControlContainer;
          if (l_oUCCSchedule != null)
          {
            // Loads the schedule sub-view into its container. A missing container is reported as
            // NOTFOUNDControl and skips the steps that follow.
            l_Result += SwapView(m_UCCSCHEDULE_ControlId, base.PagePath + m_PENALTYSCHEDULE_UC);
          }
          else
          {
            l_Result += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "uccPenaltySchedule not found in InitialLoad");
          }

          // Cancel stays disabled on the create page because no run exists yet;
          // RefreshProgressStatistics enables it while a run is active.
          if(l_Result.IsSuccess)
            l_Result += DisableNavigationButton("btnCancel", true);

          // The route box is enabled only for users holding the Utility Billing license; otherwise
          // it keeps whatever state the page gives it.
          if (l_Result.IsSuccess && CurrentUser.HasLicense("Utility Billing"))
          {
            Welririx.UI.Web.Controls.EditBox l_EbRoute = base.FindControl(m_ADDRESSROUTE_ControlId) as Welririx.UI.Web.Controls.EditBox;
            if (l_EbRoute != null)
            {
              l_EbRoute.Enabled = true;
            }
            else
            {
              l_Result += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Route control not found in InitialLoad().");
            }
          }
        
        }
        else if (l_CurrentPage.Equals(m_SUMMARY_Page))
        {
          // On the summary page, fills the elapsed and completion labels from the state strings
          // saved by CalculateElapsedTime.
          l_Result += SetPenaltyCompletionTime();
        }
      }
      return l_Result;
    }

    /// <summary>
	/// This method is called before a sub-UserControlContainer's controller is rendered.
	/// </summary>
	/// <param name="p_UCCID">p_UCCID is the ID of the sub-UserControlContainer to load.</param>
	/// <returns>
	/// This method needs to be overridden in order to perform any additional initial load tasks. This can include
	/// activities such as setting control properties, limiting disabling/enabling controls, etc.
	/// </returns>
	protected override Welririx.Core.Result InitialLoad(string p_UCCID)
	{
		Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

		// Only sub-containers whose ID contains the progress container name are handled here. Any
		// other ID, or null, returns Success with nothing done.
		if (p_UCCID != null && p_UCCID.IndexOf(m_UCCPROGRESS_ControlId) >= 0)
		{
			// Once progress is shown, all seven parameter fields are locked so the submitted run's
			// inputs cannot be edited.
			string[] arrControlIDs = {m_BILLTYPE_ControlId,m_CYCLE_ControlId,m_ADDRESSROUTE_ControlId,
                       m_DESCRIPTION_ControlId,m_ACCOUNTGROUP_ControlId,m_ACCOUNTSUBGROUP_ControlId,_STARTDATETIME_ControlId};

			foreach (string l_EbControlName in arrControlIDs)
			{
				// As this is a text field, we want to show the popup, but not be able to edit. This property
				// is only read when servercontrol is disabled
				if (l_EbControlName.Equals(m_BILLTYPE_ControlId))
				{
					// Only the bill type box gets this extra attribute, set to false so its popup
					// is not offered while the box is disabled.
					l_Result += base.Page.AddCommand( new CmdSetControlAttribute(base.GetDecoratedName(l_EbControlName), 
										"ShowPopupWhenDisabled", false));
				}

				// Each field is disabled on the client through a page command rather than by
				// changing the server control.
				l_Result += base.Page.AddCommand( new CmdSetControlAttribute(base.GetDecoratedName(l_EbControlName), 
									"enabled", false ));
			}
		}
		
		return l_Result;
	}	
    #endregion

    #region Actions
    /// <summary>
    /// This method is the callback for the selection in a popup applet.
    /// </summary>
    /// <param name="p_BillType"></param>
    /// <returns></returns>
    public Welririx.Core.Result OnBillTypePopupClose(params object[] p_BillType)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // Null or empty arguments leave the result as Success and the component unchanged.
      if (p_BillType != null && p_BillType.Length > 0)
      {
        GridState l_BillTypeGrid = p_BillType[0] as Welririx.UI.Web.Controls.GridState;

        // l_BillTypeGrid is dereferenced without a null check, so the first argument is expected
        // to be a GridState. Only the first selected row is used.
        if (l_BillTypeGrid.SelectedRows.Count > 0)
        {
          IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
          if (l_Penalty != null)
          {
            // Copies the bill type name and key from the BillType and BillTypeKey cells of the
            // first selected row onto the component.
            l_Penalty.BillType.BillType = Welririx.Core.Converter.CastToString(l_BillTypeGrid.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value);
            l_Penalty.BillType.BillTypeKey = Welririx.Core.Converter.CastToInt(l_BillTypeGrid.SelectedRows[0].Cells.GetByInternalColumnID("BillTypeKey").Value);
            // Moves focus to the cycle box, the next input after bill type.
            l_Result += base.Page.AddCommand( new CmdSetFocus(m_CYCLE_ControlId));
          }
          else
          {
            l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in OnBillTypePopupClose");
          }
        }
      }

      return l_Result;
    }
    /// <summary>
    /// Invoked from Penalty progress page. This method is called when the user clicks on the "Create Penalty Run" button.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClickAddAnotherPenalty()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // RenderCreatePenalty clears the component and returns to the create page, so the next run
      // starts from blank inputs.
      l_Result += RenderCreatePenalty();

      return l_Result;
    }

    /// <summary>
    /// Invoked from Penalty summary page. This method is called when the user clicks on the penalty infoviewer button.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClickPenaltyInfoviewer()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // Opens the infoviewer for the current run's PenaltyKey. Passing a null callback means
        // nothing runs in this applet when it closes.
        l_Result += base.CallChildApplet(m_INFOVIEWERAPPLET_Moniker, null, l_Penalty.PenaltyKey);
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in OnClickPenaltyInfoviewer");
      }
        return l_Result;
    }
    /// <summary>
    /// This method is called when the user clicks on the bill type or deposit type popup button.
    /// The popup called is decided by the value of m_BILLTYPEPOPUPAPPLET_Moniker.
    /// It passes in the value entered in the text box control to the child applet.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClickBillTypePopup()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      string l_PopupCondition = NullDefault.StringDefault;
      
      // The text already typed in the bill type box is passed to the popup as its starting
      // condition. The popup opens only if that value could be read.
      l_Result += GetFormControlValue(m_BILLTYPE_ControlId, ref l_PopupCondition);

      if (l_Result.IsSuccess)
       {
	
       // Registers OnBillTypePopupClose as the callback that receives the selected grid.
       l_Result += base.CallChildApplet(m_BILLTYPEPOPUPAPPLET_Moniker, new EventDelegate(OnBillTypePopupClose), l_PopupCondition);      
       }
      return l_Result;
    }

    /// <summary>
    /// Invoked from Penalty initial view page. This method is called when the user clicks on the Generate button.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClickGenerate()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      bool l_AreInputsValid = false;

      // CreatePenalty validates the page and schedules the run; l_AreInputsValid comes back false
      // when page validation fails.
      l_Result += CreatePenalty(out l_AreInputsValid);

      if (l_Result.IsSuccess)
      {
        // Only a valid, successfully scheduled run disables Generate and switches to the progress
        // sub-view; otherwise the create page stays as it is.
        if (l_AreInputsValid)
        {
          l_Result += DisableNavigationButton("btnGenerate", true);
          if (l_Result.IsSuccess)
          {
            l_Result += SwapView(m_UCCPROGRESS_ControlId, base.PagePath + m_PENALTYPROGRESS_UC);
          }
        }
      }

      return l_Result;
    }
    /// <summary>
    /// Invoked from Penalty progress page. This method is called when the user clicks on the refresh button.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClickRefresh()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // Reloads the run and updates either the progress labels or the page, depending on the batch
      // status.
      l_Result += RefreshProgressStatistics();

      return l_Result;
    }

    /// <summary>
    /// Invoked from the Cancel button, which RefreshProgressStatistics enables while a run is in progress.
    /// </summary>
    public Welririx.Core.Result OnClickCancel()
    {
      // Cancel stops the current run through HaltPenalty, which may show a localized message if
      // the halt is refused.
      return HaltPenalty();
    }

    /// <summary>
    /// Opens the route popup with a localized page title and the component's current RouteId; the
    /// selection comes back through OnRoutePopupClose.
    /// </summary>
    public Welririx.Core.Result OnClickRoutePopup()

    {

      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;



      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;

      if (l_Penalty != null)
      {

        string l_PageTitle = "";

        // The title is loaded from the Welririx.Billing resources using the
        // AddressRoutePopup_PageTitle key.
        Strings.LoadStringFromResourceFile(ref l_PageTitle, "AddressRoutePopup_PageTitle", "Welririx.Billing");

        l_Result += base.CallChildApplet(m_ROUTEPOPUPAPPLET_Moniker, new EventDelegate(OnRoutePopupClose), l_PageTitle, l_Penalty.Route.RouteId);

      }

      else

      {

        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in OnClickRoutePopup");

      }

      return l_Result;

    }

    /// <summary>
    /// Receives the route popup's grid and stores the first selected row's Route.RouteKey on the
    /// component. Only the key is set, not the route ID.
    /// </summary>
    public Welririx.Core.Result OnRoutePopupClose(params object[] p_SelectedRoute)

    {

      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;



      // Null or empty arguments leave the route unchanged and return Success.
      if (p_SelectedRoute != null && p_SelectedRoute.Length > 0)

      {

        Welririx.UI.Web.Controls.GridState l_objGrid = p_SelectedRoute[0] as Welririx.UI.Web.Controls.GridState;



        int l_iRouteKey = NullDefault.IntDefault;

        // With no selected rows the route is left unchanged and no error is added.
        if (l_objGrid.SelectedRows.Count > 0)

        {

          l_iRouteKey = Converter.CastToInt(l_objGrid.SelectedRows[0].Cells["Route.RouteKey"].Value);

          IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;

          if (l_Penalty != null)

          {

            l_Penalty.Route.RouteKey = l_iRouteKey;

          }

          else

          {

            l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in OnRoutePopupClose");

          }

        }

        }

      return l_Result;

    }
    /// <summary>
    /// This Method is invoked when the actual event occurs on client.
    /// It is defined below to call the appropriate method at controller level.
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnProcessingMethodChange()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      // A processing method value of 0 means run now, so the start date box is disabled because
      // SetToRunNow supplies the time. Any other value enables the box; a non-numeric value makes
      // int.Parse throw.
      if (int.Parse(GetControlValue(GetDecoratedName(_PROCESSMETHOD_ControlID)).ToString()) == 0)
      {
        l_Result += SetControlAttribute(GetDecoratedName(_STARTDATETIME_ControlId),
                              "Enabled", "enabled", "False");
      }
      else
      {
        l_Result += SetControlAttribute(GetDecoratedName(_STARTDATETIME_ControlId),
                              "Enabled", "enabled", "True");
      }
      return l_Result;
    }
    #endregion

    #region Run Statistics and Status Tab
    /// <summary>
    /// This method updates the progress page statistics. It will fetch the computed data from the penalty component
    /// and display it on client.
    /// </summary>
    /// <returns></returns>
    private Welririx.Core.Result RefreshProgressStatistics()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // Reloads the run from storage so the status, counts and start time reflect the batch's
        // latest progress.
        l_Result += l_Penalty.LoadByKey();

        if (l_Result.IsSuccess)
        {
          // Elapsed and remaining times are saved to state before branching. The summary page
          // reads them on its next InitialLoad, and the progress page reads them through
          // SetElapsedTime.
          l_Result += CalculateElapsedTime(ref l_Penalty);
          // Returns nothing, so a time-left calculation never changes the result.
          CalculateTimeLeft(l_Penalty);

          if (l_Result.IsSuccess)
          {
            // Any of these seven final statuses ends polling and shows the summary page; any other
            // status is treated as still active.
            if ((l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Cancelled) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Completed) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Failed) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halted) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Missed) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Postponed) ||
                (l_Penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Bad))
            {
              l_Result += RenderStatusTab();
            }
            else
            {
              // Cancel is enabled only while the run is still active.
              l_Result += DisableNavigationButton("btnCancel", false);

              if (l_Result.IsSuccess)
              {
                // Pushes the saved elapsed and remaining strings to the labels, then fills the
                // status or count labels.
                l_Result += SetElapsedTime();
                if (l_Result.IsSuccess)
                {
                  l_Result += ProcessScheduleStatus();
                }
              }
            }
          }
        }
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in OnClickRefresh().");
      }
      return l_Result;
    }

    private Welririx.Core.Result RenderStatusTab(params object[] p_objKeys)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // Switches to the summary page and records it, so the next InitialLoad fills the summary
      // labels from state.
      l_Result += base.SetViewPage(base.PagePath + m_SUMMARY_Page);

      if (l_Result.IsSuccess)
        SaveStateValue(m_CURRENTPAGE_State, m_SUMMARY_Page);

      return l_Result;
    }

    private Welririx.Core.Result ProcessScheduleStatus()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // A running task shows live counts. Otherwise a status word is shown with both counts
        // reset; statuses not listed leave the status text at the default string.
        if (l_Penalty.Schedule.TaskStatus == BatchTaskStatus.Running)
        {
          l_Result += CalculateRunningValues();
        }
        else
        {
          String l_Status = NullDefault.StringDefault;
          if (l_Penalty.Schedule.TaskStatus == BatchTaskStatus.New || l_Penalty.Schedule.TaskStatus == BatchTaskStatus.Scheduled)
          {
            l_Status = " ...Scheduled.";
          }
          else if (l_Penalty.Schedule.TaskStatus == BatchTaskStatus.Initializing)
          {
            l_Status = "Intializing...";
          }
          else if (l_Penalty.Schedule.TaskStatus == BatchTaskStatus.Stopping || l_Penalty.Schedule.TaskStatus == BatchTaskStatus.Stopped)
          {
            l_Status = "Halting...";
          }
          l_Result += SetControlValueContaining(m_PERCENTPROGRESS_ControlId, l_Status);
          // Counts are reset to the integer default while the task is not running.
          l_Result += SetControlValueContaining(m_ACCOUNTSPROCESSED_ControlId, NullDefault.IntDefault);
          l_Result += SetControlValueContaining(m_TOTALACCOUNTS_ControlId, NullDefault.IntDefault);
        }
      }
      return l_Result;
    }

    private Welririx.Core.Result CalculateRunningValues()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        string l_Running = "Running...";
        // Until at least one account has been processed, only "Running..." is shown instead of
        // figures.
        if (l_Penalty.NumberOfAccounts > 0)
        {
          {
            l_Result += SetControlValueContaining(m_ACCOUNTSPERMINUTE_ControlId, l_Penalty.RunAverage);
            l_Result += SetControlValueContaining(m_ACCOUNTSPROCESSED_ControlId, l_Penalty.NumberOfAccounts);
            l_Result += SetControlValueContaining(m_TOTALACCOUNTS_ControlId, l_Penalty.TotalNumberOfAccounts);
            if (l_Result.IsSuccess)
            {
              decimal l_decPercentComplete = new decimal(0);
              if (l_Penalty.TotalNumberOfAccounts > 0)
              {
                // Example: 37 of 150 accounts is 24.666 percent, which Math.Ceiling turns into "25
                // %". A total of zero keeps the value at 0 and shows "0 %".
                l_decPercentComplete = ((decimal)l_Penalty.NumberOfAccounts / (decimal)l_Penalty.TotalNumberOfAccounts) * 100;
              }
              l_Result += SetControlValueContaining(m_PERCENTPROGRESS_ControlId, Math.Ceiling(l_decPercentComplete) + " %");
            }
          }
        }
        else
        {
          l_Result += SetControlValueContaining(m_PERCENTPROGRESS_ControlId, l_Running);
        }
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "BillRun component is null in ProcessScheduleStatus");
      }
      return l_Result;
    }


    private Welririx.Core.Result CreatePenalty(out Boolean p_AreInputsValid)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      Boolean l_IsValid = true;

      // When page validation fails, nothing is scheduled, the inputs are reported invalid, and the
      // result stays Success.
      if (base.ValidatePageControls())
      {
        IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
        if (l_Penalty == null)
        {
          // A missing component adds an error, so the IsSuccess check that follows skips
          // scheduling.
          l_Result += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in CreatePenalty");
        }

        if (l_Result.IsSuccess)
        {
          if (l_IsValid)
          {
            // isValid goes in by reference, and whatever value it holds afterwards is what
            // CreatePenalty reports as p_AreInputsValid.
            l_Result += ScheduleAndRun(l_Penalty, ref l_IsValid);
            }
          }
      }
      else
      {
        l_IsValid = false;
      }

      p_AreInputsValid = l_IsValid;

      return l_Result;
    }

    private Welririx.Core.Result ScheduleAndRun(IPenalty penalty, ref Boolean isValid)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      if (l_Result.IsSuccess)
      {
        if (isValid)
        {
          Hashtable l_hshBillingBatchManagerConfigInfo = new Hashtable();
          // Fills the table from the batch manager configuration under the CreatePenaltyRunInputs
          // node. Its CommitNumber, ServerKey and TaskName entries are used below.
          l_Result += penalty.GetBillingBatchManagerConfigInfo(m_TASKNAME_XMLNode, ref l_hshBillingBatchManagerConfigInfo);

          if (l_Result.IsSuccess)
          {
            if (isValid)
            {
              // Value 0 (run now) stamps the current time on a one-time schedule; any other value
              // takes the start date from the form and checks it.
              if (int.Parse(GetControlValue(GetDecoratedName(_PROCESSMETHOD_ControlID)).ToString()) == 0)
              {
                l_Result += SetToRunNow();
              }
              else
              {
                l_Result += SetPenaltyTimeSchedule();
              }

              if (l_Result.IsSuccess)
              {
                DateTime l_RunDate = NullDefault.DateTimeDefault;
                // For "Run Now", SetToRunNow has put the current time on the schedule but not into
                // this control, so RunDate takes the schedule's time, not what the start date box holds.
                l_Result += GetFormControlValue(_STARTDATETIME_ControlId, ref l_RunDate);
                // For run now, RunDate is replaced with the schedule's start time, because the
                // start date box was not updated by SetToRunNow.
                if (int.Parse(GetControlValue(GetDecoratedName(_PROCESSMETHOD_ControlID)).ToString()) == 0)
                  l_RunDate = penalty.Schedule.TimeSchedule.StartingDate;

                // The commit number from the configuration is stored on the run and also passed to
                // SchedulePenalty below.
                penalty.CommitNumber = Converter.CastToInt(l_hshBillingBatchManagerConfigInfo["CommitNumber"]);
                
                // Records who started the run and when; RunAverage starts at 0 and StartDateTime
                // is the baseline CalculateTimeLeft measures from.
                penalty.InitiatedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                penalty.InitiatedDateTime = DateTime.Now;
                penalty.RunAverage = 0;
                penalty.RunDate = l_RunDate;
                penalty.RunType = PenaltyRunType.Productive;
                penalty.StartDateTime = DateTime.Now;
                // Server key and task name come from the configuration table and direct the
                // schedule to the batch server and task that will run it.
                penalty.Schedule.Server.ServerKey = Converter.CastToInt(l_hshBillingBatchManagerConfigInfo["ServerKey"]);
                penalty.Schedule.Task.TaskName = Converter.CastToString(l_hshBillingBatchManagerConfigInfo["TaskName"]);
                penalty.Schedule.Task.TaskType = "1";
                penalty.Schedule.Task.Moniker = m_RUNMoniker;

                // The commit number set on the penalty above is also passed in explicitly.
                l_Result += penalty.SchedulePenalty(penalty.CommitNumber);
              }

              // This reads the processing method again and queues the task when "Run Now" is
              // chosen and scheduling above succeeded.
              if (l_Result.IsSuccess && int.Parse(GetControlValue(GetDecoratedName(_PROCESSMETHOD_ControlID)).ToString()) == 0)
              {

                // Only run now is queued immediately. For a later start nothing is queued here,
                // and the run is left on the schedule saved by SchedulePenalty.
                BatchManagerProxy.EnqueueWelririxBatchTask(penalty.Schedule);
              }

              if (l_Result.IsSuccess)
              {
                // Writes the schedule's actual start back into the start box. This may be the
                // current time, or a date adjusted by VerifyScheduleDate.
                l_Result += base.SetControlValueContaining(_STARTDATETIME_ControlId, penalty.Schedule.TimeSchedule.StartingDate);
                string l_ResourceString = "SUCCESSFULLScheduled";
                l_Result += base.LoadLocalString(ref l_ResourceString, l_ResourceString);
                // The confirmation message is the localized SUCCESSFULLScheduled text with the
                // starting date appended.
                l_Result += base.OpenMessageBox((l_ResourceString + penalty.Schedule.TimeSchedule.StartingDate), CmdShowMessageBox.MessageBoxType.OKOnly);
              }
            }
          }
        }
      }
      return l_Result;
    }

    private Welririx.Core.Result SetToRunNow()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // Run now means a one-time schedule starting at the current local time, marked as
        // Scheduled.
        l_Penalty.Schedule.TimeSchedule.StartingDate = System.DateTime.Now;
        l_Penalty.Schedule.TimeSchedule.ScheduleType = Welririx.Resources.TimeScheduleType.OneTime;
        l_Penalty.Schedule.ScheduleStatus = BatchScheduleStatus.Scheduled;
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in SetToRunNow");
      }
      return l_Result;
    }

    #endregion

    #region UI Operations

    /// <summary>
    /// Sends a client command for a named navigation button; passing false enables the button.
    /// </summary>
    private Welririx.Core.Result DisableNavigationButton(string p_BtnName, bool p_Disable)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      l_Result += base.Page.AddCommand( new CmdSetInternalButtonDisabled(p_BtnName, p_Disable));

      return l_Result;
    }

    /// <summary>
    /// Loads a localized message by ID. The default control ID shows it in a message box, and any
    /// other ID attaches it as a validation message on that control. A null control ID throws on
    /// Equals.
    /// </summary>
    private Welririx.Core.Result DisplayMessage(string p_sMessageID, string p_sControlID)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      string l_sMessage = NullDefault.StringDefault;

      l_Result += Strings.LoadLocalString(ref l_sMessage, this, p_sMessageID);
      if (l_Result.IsSuccess)
      {
        if (p_sControlID.Equals(NullDefault.StringDefault))
        {
          l_Result += base.OpenMessageBox(l_sMessage, CmdShowMessageBox.MessageBoxType.OKOnly);
        }
        else
        {
          l_Result += base.Page.AddCommand(new CmdSetValidationMsg(p_sControlID, l_sMessage));
        }
        // When showing the message fails, a generic error is added on top of the underlying one.
        if (!l_Result.IsSuccess)
        {
          l_Result += new Welririx.Core.Result(this, AppletResultCodes.FAILGeneric, ResultSeverity.Error, "Display Message failed. in DisplayMessage.");
        }
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.FAILGeneric, ResultSeverity.Error, "Unable to read resource file in DisplayMessage.");
      }

      return l_Result;
    }

    #endregion

    #region Data Validation and Transfomation Functions

    /// <summary>
    /// Reads a DateTime from the control's decorated name. A null value gives NOTFOUNDControl, and
    /// an InvalidCastException gives EXCEPTIONSystem. p_ControlValue is left unchanged on failure,
    /// and other exceptions from Convert.ToDateTime, such as a FormatException, are not caught.
    /// </summary>
    private Welririx.Core.Result GetFormControlValue(string p_ControlID, ref DateTime p_ControlValue)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      Object l_oControlValue = base.GetControlValue(GetDecoratedName(p_ControlID));

      try
      {
        if (l_oControlValue != null)
        {
          p_ControlValue = Convert.ToDateTime(l_oControlValue);
        }
        else
        {
          l_Result += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_ControlID + " value is null in GetFormControlValue");
        }
      }
      catch (InvalidCastException ex)
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.EXCEPTIONSystem, ResultSeverity.Error, "Invalid Cast Exception", ex);
      }

      return l_Result;
    }

    /// <summary>
    /// Unlike the DateTime overload, this one looks the control up by the raw ID with
    /// GetControlValueContaining rather than by decorated name.
    /// </summary>
    private Welririx.Core.Result GetFormControlValue(string p_ControlID, ref string p_ControlValue)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      Object l_oControlValue = base.GetControlValueContaining(p_ControlID);

      if (l_oControlValue != null)
      {
        p_ControlValue = Welririx.Core.Converter.CastToString(l_oControlValue);
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_ControlID + " value is null in GetFormControlValue");
      }

      return l_Result;
    }

    #endregion

    #region Schedule and Stop Run

    private Welririx.Core.Result HaltPenalty()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      Boolean l_IsValid = true;
      string l_HaltResourceString = NullDefault.StringDefault;

      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // The component is loaded first if needed, so HaltThisRun works on the stored run.
        if (!l_Penalty.IsLoaded)
        {
          l_Result += l_Penalty.LoadByKey();
        }

        // HaltThisRun reports through l_IsValid whether the halt was accepted, and through
        // l_HaltResourceString which message key explains a refusal.
        l_Result += l_Penalty.HaltThisRun(ref l_HaltResourceString, ref l_IsValid);

        // A message is shown only when the halt was refused and a non-blank resource key came
        // back.
        if (!l_IsValid)
        {
          if (l_HaltResourceString.Trim() != NullDefault.StringDefault)
          {
            l_Result += DisplayMessage(l_HaltResourceString, NullDefault.StringDefault);
          }
        }
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in HaltPenalty");
      }

      return l_Result;
    }

    /// <summary>
    /// CreatePenalty
    /// </summary>
    /// <returns></returns>
    private Welririx.Core.Result RenderCreatePenalty()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
      if (l_Penalty != null)
      {
        // Clears the component so the new run does not inherit the previous run's key, parameters
        // or schedule.
        l_Result += l_Penalty.Clear();
      }
      else
      {
        l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in RenderCreatePenalty");
      }

      if (l_Result.IsSuccess)
      {
        // The page is switched only if clearing succeeded, and CurrentPage is then reset to the
        // create page.
        l_Result += base.SetViewPage(PageUrl);
      }

      if (l_Result.IsSuccess)
        SaveStateValue(m_CURRENTPAGE_State, m_PENALTY_Page);

      return l_Result;
    }
    #endregion

    #region Time Calculations
    private Welririx.Core.Result SetElapsedTime()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // Copies the elapsed and remaining strings that the last refresh saved to state into the
      // progress labels.
      l_Result += SetControlValueContaining(m_ELAPSEDTIMESOFAR_ControlId, Converter.CastToString(GetStateValue(m_ELAPSEDTIME_State)));
      l_Result += SetControlValueContaining(m_TIMELEFT_ControlId, Converter.CastToString(GetStateValue(m_TIMELEFT_State)));

      return l_Result;
    }

    private Welririx.Core.Result SetPenaltyCompletionTime()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;

      // Each summary label is set only if it is found; a missing label is skipped without adding
      // an error.
      Welririx.UI.Web.Controls.Label l_ElapsedTime = base.FindControl(m_ELAPSEDTIME_ControlId) as Welririx.UI.Web.Controls.Label;
      if (l_ElapsedTime != null)
      {
        l_ElapsedTime.Text = Converter.CastToString(GetStateValue(m_ELAPSEDTIME_State));
      }

      Welririx.UI.Web.Controls.Label l_CompletedTime = base.FindControl(m_COMPLETIONTIME_ControlId) as Welririx.UI.Web.Controls.Label;
      if (l_CompletedTime != null)
      {
        l_CompletedTime.Text = Converter.CastToString(GetStateValue(m_COMPLETIONTIME_State));
      }

      return l_Result;
    }

    private Welririx.Core.Result CalculateElapsedTime(ref IPenalty penalty)
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      double totalMin = NullDefault.DoubleDefault;
      DateTime l_Completion = NullDefault.DateTimeDefault;

      // GetTotalTimeElapsed fills the completion time and the total minutes. Both are used below
      // even if that call failed, in which case they keep their default values.
      l_Result += penalty.GetTotalTimeElapsed(ref l_Completion, ref totalMin);

      // Rounds the total elapsed minutes up, then splits them into whole hours and leftover
      // minutes. For example, 125.3 minutes shows as 2 Hours and 6 Minutes, and 59.2 minutes
      // shows as 1 Hours and 0 Minutes.
      m_dHours = Math.Floor(Math.Ceiling(totalMin)/60);
      m_dMinutes = Math.Ceiling(totalMin) % 60;

      SaveStateValue(m_ELAPSEDTIME_State, m_dHours + " Hours and " + m_dMinutes + " Minutes");
      // Uses a 12-hour format with AM or PM, so a completion at 14:05 is saved as "02:05 PM".
      SaveStateValue(m_COMPLETIONTIME_State, l_Completion.ToString("hh:mm tt"));

      return l_Result;
    }
    private void CalculateTimeLeft(IPenalty penalty)
    {
      decimal totalAccounts = penalty.TotalNumberOfAccounts;
      // Exceptions count as processed, so accounts that failed still count toward progress and the
      // remaining work.
      decimal processedAccounts = penalty.NumberOfAccounts + penalty.NumberOfExceptions;
      decimal accountsLeft = totalAccounts - processedAccounts;

      TimeSpan runTime = System.DateTime.Now - penalty.StartDateTime;

      if (processedAccounts > 0)
      {
        // Projects the current rate onto the accounts left. For example, 20 minutes spent on 100
        // of 400 accounts leaves 300, giving 20 × 3 = 60 minutes, shown as 1 Hours and 0 Minutes.
        decimal estimatedTotalMinutesLeft = (decimal)runTime.TotalMinutes * (accountsLeft / processedAccounts);
        decimal estimatedHoursLeft = Math.Floor(estimatedTotalMinutesLeft / 60);
        decimal estimatedMinutesLeft = Math.Floor(estimatedTotalMinutesLeft % 60);

        SaveStateValue(m_TIMELEFT_State, estimatedHoursLeft + " Hours and " + estimatedMinutesLeft + " Minutes");
      }
      else
      {
        // With nothing processed yet there is no rate, so an empty string is saved and the label
        // shows blank.
        SaveStateValue(m_TIMELEFT_State, System.String.Empty);
      }
    }

    private Welririx.Core.Result SetPenaltyTimeSchedule()
    {
      Welririx.Core.Result l_Result = Welririx.Core.Result.Success;
      DateTime l_dCalcDate = NullDefault.DateTimeDefault;

      // Reads the requested start from the form. A read failure skips scheduling, and its error is
      // returned.
      l_Result += GetFormControlValue(_STARTDATETIME_ControlId, ref l_dCalcDate);

      if (l_Result.IsSuccess)
      {
        // An unset date falls back to the server's current date before it is checked.
        if (l_dCalcDate.Equals(NullDefault.DateTimeDefault))
        {
          l_dCalcDate = ServerApplication.GetDateNow();
        }
        IPenalty l_Penalty = CompList.GetByID(m_PENALTY) as IPenalty;
        // VerifyScheduleDate checks the date and may adjust it in place. Its failure returns
        // before the component is checked or changed.
        l_Result += l_dCalcDate.VerifyScheduleDate(ref l_dCalcDate);

        if (l_Result.IsSuccess)
        {
          if (l_Penalty != null)
          {
            // Stores a one-time schedule at the checked date, with WeekOfMonth set to LastWeek.
            l_Penalty.Schedule.TimeSchedule.StartingDate = l_dCalcDate;
            l_Penalty.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.OneTime;
            l_Penalty.Schedule.TimeSchedule.WeekOfMonth = WeekOfMonth.LastWeek;
          }
          else
          {
            l_Result += new Welririx.Core.Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty component is null in SetPenaltyTimeSchedule");
          }
        }
      }

      return l_Result;
    }

    #endregion
  }
}
