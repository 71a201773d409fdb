/*
 * Drives a web info-viewer form for penalty runs: it opens a window on a chosen run, draws one of
 * six tabs (status, bills, reversed, exceptions, comments, batch log), refreshes live progress
 * figures and lets the user generate, schedule or cancel a run. Two IPenalty components live in
 * the applet's component list, one under PenaltyRun for the run being viewed and one under
 * PenaltyReverseRun for a reverse run built from it, and SetDefaultValues must register both
 * before the Penalty property or the handlers can find them. Most methods return Result objects
 * that are summed with +=, and most steps run only while the running total is still a success.
 * Page state carries the current tab, the run-time total, the client-id prefix and resume mode
 * between requests, and DisplaySelectedPenaltyRunInformation uses the saved tab to redraw after
 * next/previous navigation. Client effects are queued as page commands that enable or disable
 * buttons and controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Core.Extensions;
using Welririx.MeterManagement.Water;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Search;
using Welririx.UI.Web.Services;

// RFC 265738 Controlled-cycle Fixed/Reverse Penalty

namespace Welririx.Billing
{
    /// <summary>
    /// Controller class for the PenaltyRun form
    /// </summary>
    public class PenaltyInfoviewerApplet : InfoViewerApplet
    {
        #region Free-Form pager constants

        /// <summary>
        /// Format strings for the ORDER BY clause that OnBeforeSystemExceptionGridPage puts on the
        /// system-exception pager; {0} takes the id of the grid column being sorted, so a column id
        /// of Code sorted ascending gives " ORDER BY Code ASC".
        /// </summary>
        private const string _SortAsc = " ORDER BY {0} ASC";
        private const string _SortDesc = " ORDER BY {0} DESC ";

        #endregion

        #region Private key constants
        /// <summary>
        /// Within this applets some components can be referred to by keys
        /// It is safer to define them once in this definition section and use system wide names
        /// </summary>
        // The name used in the Componentslist for the executing Penalty component
        private const string PenaltyRun = "PENALTYRun";
        /// <summary>
        /// Key of the second component registered by SetDefaultValues; CreateReverseRun fills it as
        /// the reverse run, ClearReverseRun clears it on navigation, and RefreshProgressStatistics
        /// reloads it when the reverse box is ticked.
        /// </summary>
        private const string PenaltyReverseRun = "PENALTYREVERSERun";

        // different url for each applet
        // url of the Penalty applet
        private const string InfoviewerPage = "PenaltyInfoviewer.aspx";

        #region INFO VIEWER tabs
        // Tab Status
        private const string InfoviewerStatusTabPage = "PenaltyRunInfoviewerStatusTab.ascx";

        // Tab Comments
        private const string InfoviewerCommentTabPage = "PenaltyRunInfoviewerCommentTab.ascx";

        // Tab Penalty
        private const string InfoviewerBillTabPage = "PenaltyRunInfoviewerBillTab.ascx";
        // Tab Reverse
        private const string ReverseTabPage = "PenaltyRunInfoviewerReverseTab.ascx";
        // Tab Exception
        private const string InfoviewerExceptionTabPage = "PenaltyRunInfoviewerExceptionTab.ascx";
        #endregion

        #region PenaltyRun Progress 

        /// <summary>
        /// User control that SwapProgressControl swaps into the progress placeholder while a run's
        /// task is Running or just after a reverse run is generated.
        /// </summary>
        private const string ProgressPage = "PenaltyProgress.ascx";

        #endregion

        #region Batch Log Tab

        /// <summary>
        /// User control loaded into the Batch Log tab by RenderBatchLogTab.
        /// </summary>
        private const string BatchLogTabPage = "PenaltyRunInfoviewerBatchLogTab.ascx";

        #endregion

        /// <summary>
        /// Name of the batch manager configuration node that CreatePenalty reads into a Hashtable;
        /// CommitNumber, ServerKey and TaskName are then taken from it.
        /// </summary>
        private const string CreatePenaltyRunInputsNode = "CreatePenaltyRunInputs";
        /// <summary>
        /// Keys for values kept in page state between requests: CurrentTab holds the tab name to
        /// redraw, TotalRunTime a tick count, DisplayTotalRunTime a flag, DecoratorId the client-id
        /// prefix, ResumeMode the resume check, and CompletionTime and ElapsedTime the strings
        /// CalculateElapsedTime builds. CleanUpStateSettings clears every one of them.
        /// </summary>
        private const string CurrentTab = "CurrentTab";
        private const string TotalRunTime = "TotalRunTime";
        private const string DisplayTotalRunTime = "DisplayTotalRunTime";
        private const string DecoratorId = "DecoratorId";
        private const string CompletionTime = "CompletionTime";
        private const string ElapsedTime = "ElapsedTime";
        private const string ResumeMode = "ResumeMode";

        // Tab name for bill tab
        private const string BillsTab = "Bills";

        // Tab name for Status Tab
        private const string StatusTab = "Status";

        // Tab name for Comments Tab
        private const string CommentsTab = "Comments";

        // Tab name for Exception Tab
        private const string ExceptionTab = "Exception";

        // Tab name for Reverse Tab
        private const string ReverseTab = "Reversed";

        // Tab name for Log Tab
        private const string LogTab = "Log";

        // Localization
        private const string TotalRunTimeTitle = "TotalRunTimeTitle";
        /// <summary>
        /// Resource ids passed to ServerApplication.Strings.LoadLocalString; each loaded template
        /// receives the values supplied at its call, such as a count together with the plural
        /// suffix from IsPlural.
        /// </summary>
        private const string AccountsPerMinute = "AccountsPerMinute";
        private const string PenaltyCharges = "PenaltyCharges";
        private const string NumberOfAccounts = "NumberOfAccounts";
        private const string PenaltyChargesReversed = "PenaltyChargesReversed";
        private const string NumberOfAccountsReversed = "NumberOfAccountsReversed";
        private const string NumberOfExceptions = "NumberOfExceptions";
        private const string IsHalted = "IsHalted";
        private const string IsRunning = "IsRunning";
        private const string IsScheduled = "IsScheduled";
        private const string Started = "Started";
        private const string Completed = "Completed";
        private const string TotalTime = "TotalTime";
        private const string ShowName = "ShowName";

        // Group areas names
        private const string StatusSection = "gaStatusSection";
        /// <summary>
        /// Group areas are found with FindControl by these plain names; DisplayDetailsSection and
        /// DisplayExceptionSection add a NOTFOUNDControl result when theirs is missing, while
        /// DisplayActivityStatus and RenderEachSection just skip their work.
        /// </summary>
        private const string DetailSection = "gaDetailSection";
        private const string ExceptionSection = "gaExceptionSection";
        private const string ParameterSection = "gaParameterSection";

        // This is the control name of the Tab Pane
        private const string TabPaneControl = "tpPenaltyRun";

        // Progress swap control name
        private const string ProgressSwapControl = "uccPenaltyRunProgress";

        // Grid for bills
        private const string BillsGridControl = "grdBills";

        // Grid for reversed penalties
        private const string ReversedPenaltyControl = "grdReversedPenalty";

        // Grid for exception details 
        private const string ExceptionsGridControl = "grdException";
        /// <summary>
        /// System exceptions sit in a second grid on the Exception tab, fed by a pager from
        /// ProcessLog rather than by Penalty.LoadUserExceptions.
        /// </summary>
        private const string SystemExceptionsGridControl = "grdSystemExceptions";

        // Table column for bill key
        private const string BillKeyColumnControl = "gcBillKey";

        // Grid inputs control name
        private const string SeverityLevelControl = "gcSeverityLevel";
        private const string AccountKeyColumnControl = "gcAccountKey";

        // Button Generate that initiates the performance of the PenaltyRun
        // refers to the control implemented in the aspx
        private const string GenerateButtonControl = "btnGenerate";

        /// <summary>
        /// RenderStatusTab enables this button and each of the other five tab renderers disables
        /// it.
        /// </summary>
        private const string ScheduleButtonControl = "btnSchedule";

        /// <summary>
        /// Cancel opens a Yes/No box; DisplayStatusSection and RefreshProgressStatistics enable or
        /// disable it from the task state, and it is disabled after a successful halt.
        /// </summary>
        private const string CancelButtonControl = "btnCancel";

        // Start date and time control name.
        private const string StartDateTimeControl = "ebPenaltyRunStartDateTime";

        /// <summary>
        /// Bill type edit box; SetProgressControlId uses its rendered ClientID to learn the prefix
        /// the page puts in front of control ids.
        /// </summary>
        private const string BillTypeControl = "ebBillType";

        // CheckBox for reverse
        private const string ReverseCheckBoxControl = "chkReverseRun";

        // This is to set processing method control name
        private const string ProcessingMethodControl = "rbProcessingMethod";

        // Grid control name for Batch Log Tab
        private const string BatchLogGridControl = "grdBatchLog";

        // Static information control names
        private const string AccountsPerMinuteControl = "lblAPM";
        /// <summary>
        /// Labels on the progress control, written by ProcessScheduleStatus, CalculateRunningValues
        /// and SetElapsedandRemainingTimes during a refresh.
        /// </summary>
        private const string AccountsProcessedControl = "lblProcessedAccountsNo";
        private const string TotalAccountsControl = "lblTotalAccount";
        private const string PercentProgressControl = "lblPercentageProgress";
        private const string ElapsedTimeControl = "lblElapsedTimeSoFar";
        private const string CompletionTimeControl = "lblCompletiontime";
        private const string TimeLeftControl = "lblTimeLeft";

        // Window size
        private const int WindowHeight = 720;
        /// <summary>
        /// Size passed to OpenWindow when InitView opens the info viewer page.
        /// </summary>
        private const int WindowWidth = 1000;

        #endregion

        /// <summary>
        /// Positions in the params array of CreatePenalty: slot 0 is the run copied from, slot 1
        /// the run being built. CreateReverseRun passes the viewed run and the reverse component in
        /// that order.
        /// </summary>
        private const int SourcePenaltyIndex = 0;
        private const int DestinationPenaltyIndex = 1;

        #region Private fields

        /// <summary>
        /// Cache behind the Penalty property; it stays null until first read, then holds the
        /// component registered under PenaltyRun.
        /// </summary>
        private IPenalty _penalty;

        #endregion

        #region Overridden methods

        #region URL

        /// <summary>
        /// Address of the info viewer page under the applet's page path, opened by InitView.
        /// </summary>
        protected override string PageUrl
        {
            get { return base.PagePath + "/" + PenaltyInfoviewerApplet.InfoviewerPage; }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// The run shown in the viewer. The first read fetches it from the component list under
        /// PenaltyRun, so SetDefaultValues must have registered it; later reads return the cached
        /// object. While the lookup keeps returning null, each read tries again.
        /// </summary>
        protected IPenalty Penalty
        {
            get
            {
                if (_penalty == null)
                {
                    // Get the Penalty out of the Applets ComponentList.
                    // Its keyed as "PENALTYRun"                    
                    _penalty = CompList.GetById<IPenalty>(PenaltyRun);
                }
                return _penalty;
            }
            set { _penalty = value; }
        }

        #endregion

        #region Default Methods

        /// <summary>
        /// Registers two fresh IPenalty components for the current user, the viewed run under
        /// PenaltyRun and a spare under PenaltyReverseRun, and does so only if the base defaults
        /// succeed. A component that NewComponent fails to create is skipped without an error, and
        /// later lookups for its key yield null, which several handlers report as NULLComponent.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;

            res += base.SetDefaultValues();

            if (res.IsSuccess)
            {
                IPenalty run = base.NewComponent<IPenalty>(base.CurrentUser);
                if (run != null)
                {
                    base.CompList.Add(run, PenaltyRun);
                }
                IPenalty reverseRun = base.NewComponent<IPenalty>(base.CurrentUser);
                if (reverseRun != null)
                {
                    base.CompList.Add(reverseRun, PenaltyReverseRun);
                }
            }

            return res;
        }

        /// <summary>
        /// Removes every page-state value this applet saves, after the base cleanup, so a later
        /// open starts without the previous run's tab, timing and resume flags.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            this.ClearStateValue(CurrentTab);
            this.ClearStateValue(TotalRunTime);
            this.ClearStateValue(DisplayTotalRunTime);
            this.ClearStateValue(DecoratorId);
            this.ClearStateValue(ResumeMode);
            this.ClearStateValue(CompletionTime);
            this.ClearStateValue(ElapsedTime);
        }
        #endregion

        #region Result InitView(int p_iPenaltyRunKey)
        /// <summary>
        /// InitView calls into InitInfoViewer to populate the InfoViewer, with Penalty Runs
        /// </summary>
        /// <param name="p_iPenaltyRunKey">Key to last Penalty Run, object is passed in</param>
        /// <returns>an instance of Result encapulating the result of the function</returns>
        public Result InitView(int p_iPenaltyRunKey)
        {
            return InitView(p_iPenaltyRunKey, true);
        }

        /// <summary>
        /// Points the viewer at a run and opens its window. With enableInfoViewer false the base
        /// InitInfoViewer step is skipped, but the key check and window opening still run. A key
        /// must be greater than 1: for 1, 0 or a negative key nothing is opened and an
        /// INVALIDPenaltyRunKey error is added. After the window opens, the run-time state is reset
        /// just as ResetStateValue does.
        /// </summary>
        public Result InitView(int p_iPenaltyRunKey, bool enableInfoViewer)
        {
            Result res = Result.Success;
            if (enableInfoViewer)
            {
                res += base.InitInfoViewer(p_iPenaltyRunKey, PenaltyRun);
            }

            if (res.IsSuccess)
            {
                if (p_iPenaltyRunKey > 1)
                {
                    // Records exist
                    // --------------------

                    // Populate Penalty Run key
                    if (res.IsSuccess)
                    {
                        Penalty.PenaltyKey = p_iPenaltyRunKey;
                        res += this.OpenWindow(PageUrl, WindowWidth, WindowHeight);
                    }

                    if (res.IsSuccess)
                    {
                        this.SaveStateValue(TotalRunTime, NullDefault.DoubleDefault);
                        this.SaveStateValue(DisplayTotalRunTime, false);
                    }
                }
                    // Not a valid Penalty Run key
                    // --------------------
                else
                {
                    res += new Result(this,
                                      AppletResultCodes.INVALIDPenaltyRunKey,
                                      ResultSeverity.Error,
                                      "Not a valid PenaltyRunKey in InitView().");
                }
            }
            return res;
        }
        #endregion

        #region InitialLoad
        /// <summary>
        /// First load of the page: after the base load the viewed run is loaded by its key, and
        /// only then is the Reversed tab set up, since that step reads the loaded RunType.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            res += base.InitialLoad();

            if (res.IsSuccess)
            {
                // Load the PenaltyRun
                res += Penalty.LoadByKey();

                if (res.IsSuccess)
                {
                    res += InitializeInfoViewer();
                }
            }

            return res;
        }

        private Result InitializeInfoViewer()
        {
            Result res = Result.Success;
            // CmdShowTab gets Penalty.RunType != PenaltyRunType.Reverse as its flag for
            // tabReversed: true for any other run type, false when the viewed run is itself a
            // reverse run.
            res += Page.AddCommand(new CmdShowTab(this.GetDecoratedName(PenaltyInfoviewerApplet.TabPaneControl), "tabReversed", Penalty.RunType != PenaltyRunType.Reverse));

            return res;
        }
        #endregion

        #region InfoViewer Events
        /// <summary>
        /// Next-button handler. A null key adds an error; otherwise the base moves to the next run.
        /// A key equal to NullDefault.StringDefault leaves the display as it is. For any other key,
        /// after a successful move, the reverse component is cleared, the saved tab is redrawn for
        /// the new run, and PerformToWindow is set even if the clear failed.
        /// </summary>
        public override Result InfoNextButtonClicked(object p_objPenaltyRunKey, bool p_bWindowClosed)
        {
            Result res = Result.Success;

            // Provide PenaltyRunKey parameter in this overloaded method            
            if (p_objPenaltyRunKey != null)
            {
                res += base.InfoNextButtonClicked(p_objPenaltyRunKey, p_bWindowClosed);
            }
            else
            {
                res += new Result(this,
                                  AppletResultCodes.INVALIDPenaltyRunKey,
                                  ResultSeverity.Error,
                                  "Not a valid PenaltyRunKey in InfoNextButtonClicked().");
            }

            // When the key is null, res already holds the error added above, so && stops before
            // Equals is called on the null key.
            if (res.IsSuccess && !p_objPenaltyRunKey.Equals(NullDefault.StringDefault))
            {
                res += ClearReverseRun();
                if (res.IsSuccess)
                {
                    res += DisplaySelectedPenaltyRunInformation();
                }
                PerformToWindow = true;
            }

            return res;
        }

        /// <summary>
        /// Mirror of InfoNextButtonClicked for the previous run, with the same null-key error, the
        /// same skip for a key equal to NullDefault.StringDefault and the same clear-and-redraw
        /// sequence.
        /// </summary>
        public override Result InfoPreviousButtonClicked(object p_objPenaltyRunKey, bool p_bWindowClosed)
        {
            Result res = Result.Success;

            // Provide PenaltyRunKey parameter in this overloaded method
            if (p_objPenaltyRunKey != null)
            {
                res += base.InfoPreviousButtonClicked(p_objPenaltyRunKey, p_bWindowClosed);
            }
            else
            {
                res += new Result(this,
                                  AppletResultCodes.INVALIDPenaltyRunKey,
                                  ResultSeverity.Error,
                                  "Not a valid PenaltyRunKey in InfoPreviousButtonClicked().");
            }

            if (res.IsSuccess && !p_objPenaltyRunKey.Equals(NullDefault.StringDefault))
            {
                res += ClearReverseRun();
                if (res.IsSuccess)
                {
                    res += DisplaySelectedPenaltyRunInformation();
                }
                PerformToWindow = true;
            }

            return res;
        }
        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Builds a new run in slot 1 from an existing one in slot 0 and either processes or
        /// schedules it. When slot 0 is null, the viewed run from the component list becomes the
        /// source and the new run is a Live run handed to ProcessPenalty; when the caller supplies
        /// a source, the new run is a Reverse run linked to that source and scheduled with the
        /// batch manager. The processing-method radio button picks run now (0) or a scheduled time
        /// (any other value). A null source after the lookup yields a NULLComponent error and
        /// nothing is changed.
        /// </summary>
        private Result CreatePenalty(params IPenalty[] penalty)
        {
            Result res = Result.Success;
            bool isLive = NullDefault.BoolDefault;
            bool isValid = true;

            if (penalty[SourcePenaltyIndex] == null)
            {
                penalty[SourcePenaltyIndex] = CompList.GetByID(PenaltyRun) as IPenalty;
                isLive = false;
            }
            else
            {
                isLive = true;
            }
            if (penalty[SourcePenaltyIndex] != null)
            {
                // Copies the source's selection criteria so the new run covers the same bill type,
                // route, billing cycle, account group and subgroup.
                penalty[DestinationPenaltyIndex].BillType.BillType = penalty[SourcePenaltyIndex].BillType.BillType;
                penalty[DestinationPenaltyIndex].BillType.BillTypeKey = penalty[SourcePenaltyIndex].BillType.BillTypeKey;
                penalty[DestinationPenaltyIndex].Route.RouteKey = penalty[SourcePenaltyIndex].Route.RouteKey;
                penalty[DestinationPenaltyIndex].BillingCycle.Code = penalty[SourcePenaltyIndex].BillingCycle.Code;
                penalty[DestinationPenaltyIndex].AccountGroup.Code = penalty[SourcePenaltyIndex].AccountGroup.Code;
                penalty[DestinationPenaltyIndex].AccountSubgroup.Code = penalty[SourcePenaltyIndex].AccountSubgroup.Code;
                // Receives the batch configuration for CreatePenaltyRunInputsNode. If this read
                // fails, every later step is skipped and a FAILEDGeneric "Error scheduling
                // Penalty." result is added.
                Hashtable inputs = new Hashtable();
                res += penalty[DestinationPenaltyIndex].GetBillingBatchManagerConfigInfo(
                    PenaltyInfoviewerApplet.CreatePenaltyRunInputsNode, ref inputs);

                if (res.IsSuccess && isValid != false)
                {
                    // Run now (0) puts the web server's current time on the schedule; any other
                    // method reads the start date box and asks the scheduler for that time through
                    // SetPenaltyRunTimeSchedule.
                    if (GetProcessingMethod() == 0)
                    {
                        res += SetToRunNow(penalty[DestinationPenaltyIndex]);
                    }
                    else
                    {
                        res += SetPenaltyRunTimeSchedule(penalty[DestinationPenaltyIndex]);
                    }
                    if (res.IsSuccess)
                    {
                        DateTime runDate = NullDefault.DateTimeDefault;

                        // The start date control is read even for a run-now request, which then
                        // takes the time SetToRunNow put on the schedule. A null control value
                        // fails the whole creation before any field of the new run is set.
                        res += GetFormControlValue(PenaltyInfoviewerApplet.StartDateTimeControl, ref runDate);
                        if (GetProcessingMethod() == 0)
                            runDate = penalty[DestinationPenaltyIndex].Schedule.TimeSchedule.StartingDate;
                        if (res.IsSuccess)
                        {
                            // These fields are stamped only after the schedule step and the date
                            // read succeed. InitiatedDateTime and StartDateTime both take the web
                            // server's clock at this moment, and RunAverage starts at 0.
                            penalty[DestinationPenaltyIndex].CommitNumber = Converter.CastToInt(inputs["CommitNumber"]);
                            penalty[DestinationPenaltyIndex].InitiatedBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                            penalty[DestinationPenaltyIndex].InitiatedDateTime = DateTime.Now;
                            penalty[DestinationPenaltyIndex].RunAverage = 0;
                            penalty[DestinationPenaltyIndex].RunDate = runDate;
                            penalty[DestinationPenaltyIndex].StartDateTime = DateTime.Now;

                            if (isLive)
                            {
                                // The batch configuration's CommitNumber is passed to
                                // SchedulePenalty, and it is also stored as the new run's
                                // CommitNumber above.
                                int commitNumber = Converter.CastToInt(inputs["CommitNumber"]);
                                // Reverse branch: the new run's task gets the server key and task
                                // name from the configuration, plus the fixed task type "1" and
                                // the moniker string set below.
                                penalty[DestinationPenaltyIndex].RunType = PenaltyRunType.Reverse;
                                penalty[DestinationPenaltyIndex].Schedule.Server.ServerKey =
                                    Converter.CastToInt(inputs["ServerKey"]);
                                penalty[DestinationPenaltyIndex].Schedule.Task.TaskName = Converter.CastToString(inputs["TaskName"]);
                                penalty[DestinationPenaltyIndex].Schedule.Task.TaskType = "1";
                                penalty[DestinationPenaltyIndex].Schedule.Task.Moniker = "Welririx.Billing.Penalty";

                                penalty[DestinationPenaltyIndex].GetLatestRunByType(1);
                                // Order matters here: ReversalOfRun is copied from the source
                                // before the new run is added to the source's Penaltys collection,
                                // and SchedulePenalty is called only when both succeed. That
                                // collection is what RenderReversedTab walks to list reversed
                                // bills.
                                res += penalty[DestinationPenaltyIndex].ReversalOfRun.CopyFrom(penalty[SourcePenaltyIndex]);
                                 res += penalty[SourcePenaltyIndex].Penaltys.Add(penalty[DestinationPenaltyIndex]);
                                if (res.IsSuccess)
                                {
                                    res += penalty[DestinationPenaltyIndex].SchedulePenalty(commitNumber);
                                }
                            }
                            else
                            {
                                // Live branch: ProcessPenalty is called directly, with no task
                                // details set here.
                                penalty[DestinationPenaltyIndex].RunType = PenaltyRunType.Live;
                                res += penalty[DestinationPenaltyIndex].ProcessPenalty();
                            }
                        }
                    }
                    // For run now, the task is queued with the batch manager once processing or
                    // scheduling succeeded.
                    if (res.IsSuccess && GetProcessingMethod() == 0)
                    {
                        // The outcome of this call is not added to res, so the result returned
                        // reflects only the steps above.
                        BatchManagerProxy.EnqueueWelririxBatchTask(penalty[DestinationPenaltyIndex].PenaltyKey,
                                                                 penalty[DestinationPenaltyIndex].Schedule);
                    }
                }
                else
                {
                    res += new Result(this, AppletResultCodes.FAILEDGeneric, ResultSeverity.Error,
                                      "Error scheduling Penalty.");
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                  "PenaltyRun component is null in CreatePenalty");
            }
            return res;
        }

        /// <summary>
        /// Marks the run to start at the web server's current time with schedule type Now and
        /// status NeedsToBeScheduled; the time stored here is what CreatePenalty copies into
        /// RunDate for a run-now request.
        /// </summary>
        private Result SetToRunNow(IPenalty penaltyRun)
        {
            Result res = Result.Success;
            if (penaltyRun != null)
            {
                penaltyRun.Schedule.TimeSchedule.StartingDate = DateTime.Now;
                penaltyRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.Now;
                penaltyRun.Schedule.ScheduleStatus = BatchScheduleStatus.NeedsToBeScheduled;
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                  "Penalty component is null in SetToRunNow");
            }
            return res;
        }

        // This method is called when user checks on reverse check box then clicks on generate button.
        private Result CreateReverseRun(IPenalty p_objPenaltyRun)
        {
            Result res = Result.Success;

            // The reverse run is built into the component under PenaltyReverseRun, so it is the
            // object RefreshProgressStatistics reloads when the reverse box is ticked.
            IPenalty reversePenaltyRun = CompList.GetByID(PenaltyReverseRun) as IPenalty;
            if (reversePenaltyRun != null)
            {
                res += CreatePenalty(p_objPenaltyRun, reversePenaltyRun);
                if (res.IsSuccess)
                {
                    res += SetControlValueContaining(StartDateTimeControl,
                                                     reversePenaltyRun.Schedule.TimeSchedule.StartingDate);
                    // The start date box gets the run's starting time, while the message shows
                    // that time plus 1.5 minutes: a start of 10:00:00 is reported as 10:01:30,
                    // formatted by Converter.CastToString.
                    res += DisplayMessage("SUCCESSFULLScheduled",
                                          Converter.CastToString(
                                              reversePenaltyRun.Schedule.TimeSchedule.StartingDate.AddMinutes(1.5)),
                                          NullDefault.StringDefault);
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent,
                                  ResultSeverity.Error, "PenaltyRun component is null in CreateReverseRun().");
            }
            return res;
        }

        /// <summary>
        /// This method is needed to stub out the Invoke call as this is a 
        /// Dummy Tab, and we don't want anything to be performed onclick.
        /// </summary>
        /// <param name="p_objKeys">Control name of DummyTab back tier</param>
        /// <returns>DummyTab Success</returns>
        public Result DummyTabFill(params object[] p_objKeys)
        {
            Result res = Result.Success;
            return res;
        }

        public Result OnClickBillsTab(params object[] p_objKeys)
        {
            Result res = Result.Success;
            // A null key array skips rendering and returns success; otherwise keys[0], if present,
            // names the tab to fill inside the clicked control.
            if (p_objKeys != null)
            {
                res += RenderBillsTab(p_objKeys);
            }
            return res;
        }

        public Result OnClickCancel()
        {
            Result res = Result.Success;
            // The run is not halted here: OpenMessageBox gets OnConfirmationCancel as its callback
            // and the halt happens there. res is replaced by the box's result rather than added
            // to.
            string message = ServerApplication.Strings.LoadLocalString("CancelProcess", this);
            res = OpenMessageBox(message,
                                 this.OnConfirmationCancel,
                                 CmdShowMessageBox.MessageBoxButton.YesNo);
            return res;
        }

        public Result OnConfirmationCancel(params object[] keys)
        {
            Result res = Result.Success;
            // Only a first key whose text is exactly "Yes" halts the run; any other answer, or an
            // empty key array, returns success with nothing changed. After a successful halt the
            // Cancel button is disabled.
            if (keys.Length > 0)
                if (keys[0].ToString().Equals("Yes"))
                {
                    res += HaltPenaltyRun();
                    if (res.IsSuccess)
                    {
                        res += DisableNavigationButton(CancelButtonControl, true);
                    }
                }
            return res;
        }

        /// <summary>
        /// This method is to call the Exception tab when it is clicked
        /// </summary>
        /// <param name="p_objKeys">Control name of the primary or secondary tiers</param>
        /// <returns>Result of the method</returns>
        public Result OnClickExceptionTab(params object[] p_objKeys)
        {
            Result res = Result.Success;

            if (p_objKeys != null)
            {
                res += RenderExceptionTab(p_objKeys);
            }
            return res;
        }

        public Result OnClickGenerate()
        {
            Result res = Result.Success;
            // Generation is refused while the viewed run's task status is Running, with a plain
            // message box rather than an error result; the check uses the viewed run even though
            // GeneratePenaltyRun builds a reverse run.
            IPenalty run = CompList.GetByID(PenaltyRun) as IPenalty;
            if (run != null)
            {
                if (run.Schedule.TaskStatus != BatchTaskStatus.Running)
                {
                    res += GeneratePenaltyRun();
                }
                else
                {
                    res += OpenMessageBox("PenaltyRun process is already running. Cannot run same PenaltyRun process again.",
                                          CmdShowMessageBox.MessageBoxType.Ok);
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                  "PenaltyRun component is null in OnClickGenerate().");
            }
            return res;
        }

        public Result OnClickRefresh()
        {
            Result res = Result.Success;
            // Every step of a refresh happens in RefreshProgressStatistics.
            res += RefreshProgressStatistics();
            return res;
        }

        /// <summary>
        /// Invoked from the Schedule button, which the Status tab enables: schedules the run again.
        /// </summary>
        public Result OnClickSchedule()
        {
            return CreateSchedulePenaltyRun(Penalty);
        }

        /// <summary>
        /// This method is to call Reverse button.
        /// </summary>
        public Result OnClickReverseButton()
        {
            Result res = Result.Success;
            // Reads the Bills grid state and gathers the bill-key cell of each selected row into
            // billKeys; with no rows selected the NOTFOUNDSelectedBills message is shown instead,
            // which fails the result only if the message itself fails.
            object result = GetControlValueContaining(BillsGridControl);
            var billKeys = new ArrayList();
            if (result != null)
            {
                GridState selectedGridState = (GridState)result;
                if (selectedGridState.SelectedRows.Count > 0)
                {
                    foreach (GridState.GridRow gridRow in selectedGridState.SelectedRows)
                    {
                        billKeys.Add(gridRow.Cells[PenaltyInfoviewerApplet.BillKeyColumnControl].Value);
                    }
                }
                else
                    res += DisplayMessage("NOTFOUNDSelectedBills", NullDefault.StringDefault, NullDefault.StringDefault);
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Grid control not found in OnClickReverseButton().");
            }
            return res;
        }

        public Result OnClickReversedTab(params object[] p_objKeys)
        {
            Result res = Result.Success;
            if (p_objKeys != null)
            {
                res += RenderReversedTab(p_objKeys);
            }
            return res;
        }

        public Result OnClickStatusTab(params object[] p_objKeys)
        {
            Result res = Result.Success;
            res += RenderStatusTab(p_objKeys);
            return res;
        }

        #region Grid row click events

        public Result OnExceptionRowClick()
        {
            Result res = Result.Success;

            // Scans the selected rows of the user-exception grid and stops at the first whose
            // severity cell parses to Warning. Enum.Parse is case-sensitive and throws
            // ArgumentException for text that is not a member name or number.
            object result = GetControlValueContaining(ExceptionsGridControl);

            if (result != null)
            {
                GridState gridState = (GridState)result;
                bool reviewOnly = false;

                foreach (GridState.GridRow gridRow in gridState.SelectedRows)
                {
                    string severityLevel =
                        Converter.CastToString(gridRow.Cells[PenaltyInfoviewerApplet.SeverityLevelControl].Value);


                    if ((UserExceptionSeverityLevel)Enum.Parse(typeof(UserExceptionSeverityLevel), severityLevel) ==
                        UserExceptionSeverityLevel.Warning)
                    {
                        reviewOnly = true;
                        break;
                    }
                }

            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Grid control not found in OnExceptionRowClick().");
            }

            return res;
        }

        #endregion
        #endregion

        #region Onclick events

        public Result OnClickReverse()
        {
            Result res = Result.Success;
            bool isChecked = NullDefault.BoolDefault;
            // Ticking the reverse box enables the processing-method choice and the Generate
            // button; clearing it disables both. In resume mode, clearing it also disables the
            // reverse box itself. A missing checkbox value stops everything with a NOTFOUNDControl
            // error.
            res += GetFormControlValue(PenaltyInfoviewerApplet.ReverseCheckBoxControl, ref isChecked);
            if (res.IsSuccess)
            {
                bool isResumed = NullDefault.BoolDefault;
                // ResumeMode is saved by DisplayStatusSection; with nothing saved
                // GetBoolStateValue gives false.
                GetBoolStateValue(PenaltyInfoviewerApplet.ResumeMode, ref isResumed);
                if (!isChecked)
                {
                    res += Page.AddCommand(
                        new CmdSetControlAttribute(GetDecoratedName(PenaltyInfoviewerApplet.ProcessingMethodControl),
                                                   "enabled", false));
                    res += DisableNavigationButton(PenaltyInfoviewerApplet.GenerateButtonControl, true);
                    if (isResumed)
                    {
                        string[] controlNames;
                        controlNames = new[]
                            {
                                PenaltyInfoviewerApplet.ReverseCheckBoxControl
                            };
                        res += EnablePenaltyRunActivityParameters(controlNames, false);
                    }
                }
                else
                {
                    res += Page.AddCommand(
                        new CmdSetControlAttribute(GetDecoratedName(PenaltyInfoviewerApplet.ProcessingMethodControl),
                                                   "enabled", true));
                    res += DisableNavigationButton(PenaltyInfoviewerApplet.GenerateButtonControl, false);
                }
            }
            return res;
        }

        public Result OnProcessingMethodChange()
        {
            Result res = Result.Success;
            // Method 0, which includes an empty or "null" selection as GetProcessingMethod reads
            // it, disables the start date box; any other value enables it.
            if (GetProcessingMethod() == 0)
            {
                res += SetControlAttribute(GetDecoratedName(PenaltyInfoviewerApplet.StartDateTimeControl),
                                           "Enabled", "enabled", "False");
            }
            else
            {
                res += SetControlAttribute(GetDecoratedName(PenaltyInfoviewerApplet.StartDateTimeControl),
                                           "Enabled", "enabled", "True");
            }
            return res;
        }

        public Result OnClickBatchLogTab(params object[] keys)
        {
            var res = Result.Success;
            if (keys != null)
            {
                res += RenderBatchLogTab(keys);
            }
            return res;
        }
        #endregion

        #region Private Methods

        private Result CheckIfReverseRun()
        {
            var res = Result.Success;
            bool isAvailable = false;
            // Enables the reverse box only when the run type is not Error, CheckMostCurrentRun
            // reports it available, its task is not Running and its ReversalOfRun key is exactly
            // 1. The method never disables the box; SwapProgressStatistics and OnClickReverse do
            // that. A failure from CheckMostCurrentRun is added to the result while the other
            // conditions still decide.
            if (Penalty.RunType != PenaltyRunType.Error)
            {
                res += Penalty.CheckMostCurrentRun(ref isAvailable);
                if (isAvailable && Penalty.Schedule.TaskStatus != BatchTaskStatus.Running
                    && Penalty.ReversalOfRun.PenaltyKey == 1)
                {
                    res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(ReverseCheckBoxControl), "enabled", true));
                }
            }
            return res;
        }

        private Result ClearReverseRun()
        {
            var res = Result.Success;
            // A missing reverse component is not an error here; the navigation handlers go on to
            // redraw.
            IPenalty reversePenaltyRun = CompList.GetByID(PenaltyReverseRun) as IPenalty;
            if (reversePenaltyRun != null)
            {
                res += reversePenaltyRun.Clear();
            }
            return res;
        }

        /// <summary>
        /// Method to enable and disable specified controls.
        /// </summary>
        /// <param name="p_strBtnName">Name of the control to be enable/disable</param>
        /// <param name="p_bDisable">Enable or disable.</param>
        private Result DisableNavigationButton(string p_strBtnName, bool p_bDisable)
        {
            Result res = Result.Success;
            // p_bDisable true disables the button and false enables it, so callers pass false to
            // turn a button back on.
            res += Page.AddCommand(new CmdSetInternalButtonDisabled(p_strBtnName, p_bDisable));
            return res;
        }

        /// <summary>
        /// Display the selected PenaltyRun.
        /// </summary>
        /// <returns>a result</returns>
        private Result DisplaySelectedPenaltyRunInformation()
        {
            Result res = Result.Success;
            var tabName = NullDefault.StringDefault;
            // When no tab name has been saved, or the saved name matches no case, no tab is
            // redrawn, but InitializeInfoViewer still sets up the Reversed tab for the new run.
            GetStringStateValue(CurrentTab, ref tabName);
            switch (tabName)
            {
                case StatusTab:
                    res += RenderStatusTab();
                    break;
                case BillsTab:
                    res += RenderBillsTab();
                    break;
                case ExceptionTab:
                    res += RenderExceptionTab();
                    break;
                case ReverseTab:
                    res += RenderReversedTab();
                    break;
                case CommentsTab:
                    res += RenderCommentsTab();
                    break;
                case LogTab:
                    res += RenderBatchLogTab();
                    break;
            }
            if (res.IsSuccess)
            {
                res += InitializeInfoViewer();
            }
            return res;
        }

        /// <summary>
        /// Display message on info viewer.
        /// </summary>
        /// <param name="p_sMessageID">Text id from local resource file.</param>
        /// <param name="p_sAppendMessage">Text to be appended at the end of the message</param>
        /// <param name="p_sControlID">Control to show the message at; empty for a message box</param>
        private Result DisplayMessage(string p_sMessageID, string p_sAppendMessage, string p_sControlID)
        {
            Result res = Result.Success;
            string sMessage = NullDefault.StringDefault;
            // p_sMessageID is a resource id, not display text; if it can't be loaded nothing is
            // shown and a FAILEDGeneric result is added. Every caller in this class passes
            // NullDefault.StringDefault as the control id, so all their messages appear in an
            // information box.
            res += ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMessageID);

            if (res.IsSuccess)
            {
                if (!p_sAppendMessage.Equals(NullDefault.StringDefault))
                {
                    sMessage += p_sAppendMessage;
                }
                if (p_sControlID.Equals(NullDefault.StringDefault))
                {
                    res += OpenMessageBox(sMessage, CmdShowMessageBox.MessageBoxType.Information);
                }
                else
                {
                    res += Page.AddCommand(new CmdSetValidationMsg(p_sControlID, sMessage));
                }

                if (!res.IsSuccess)
                {
                    res += new Result(this, AppletResultCodes.FAILEDGeneric, ResultSeverity.Error,
                                      "Display Message failed. in DisplayMessage.");
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.FAILEDGeneric, ResultSeverity.Error,
                                  "Unable to read resource file in DisplayMessage.");
            }
            return res;
        }

        private Result RetrieveBills(List<int> penalties, out FreeFormPager pager)
        {
            var res = Result.Success;
            pager = null;
            // The bill collection exists only to run LoadPenaltyBills, which fills pager for the
            // given run keys; when the collection can't be created, pager stays null and a
            // NULLComponent error is added, so callers check the result before binding.
            IBillCollection bills = NewComponent<IBillCollection>(CurrentUser);

            if (bills != null)
            {
                res += bills.LoadPenaltyBills(penalties, ref pager);
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                  "Unable to allocate Account Activity Colloection " +
                                  "object in RetrieveBills().");
            }
            return res;
        }

        /// <summary>
        /// Provide a simplified method to return a string from the control-state.
        /// </summary>
        /// <param name="p_strStateObject">Control state value in string format.</param>
        /// <param name="p_strStateValue">Receives the stored value, if any</param>
        private void GetStringStateValue(string p_strStateObject, ref string p_strStateValue)
        {
            // The ref argument keeps its prior value when nothing is stored, which lets callers
            // preset a default.
            object val = this.GetStateValue(p_strStateObject);
            if (val != null)
            {
                p_strStateValue = Converter.CastToString(val);
            }
        }

        private void GetLongStateValue(string stateObject, ref long stateValue)
        {
            // TotalRunTime is stored as a double by ResetStateValue and as a long by
            // UpdateTotalRunTime; Convert.ToInt64 accepts both, rounding a double to a whole
            // number. A missing value leaves the ref argument unchanged.
            var val = this.GetStateValue(stateObject);
            if (val != null)
            {
                stateValue = Convert.ToInt64(val);
            }
        }

        /// <summary>
        /// Provide a simplified method to return a boolean from the control state.
        /// </summary>
        /// <param name="p_strStateObject">Control state value in string format.</param>
        /// <param name="p_bStateValue">Receives the stored value, false if none</param>
        private void GetBoolStateValue(string p_strStateObject, ref bool p_bStateValue)
        {
            // Unlike the string and long helpers, this one always overwrites the ref argument,
            // with false when no value is stored. A stored value that is not a bool makes the cast
            // throw InvalidCastException.
            bool result = false;
            object val = this.GetStateValue(p_strStateObject);
            if (val != null)
            {
                result = (bool)val;
            }
            p_bStateValue = result;
        }

        /// <summary>
        /// Fills the TotalTime resource with hours, minutes and seconds. Hours come from
        /// TotalHours, while minutes and seconds are the remainder after 60 of TotalMinutes and
        /// TotalSeconds. For 1 hour 30 minutes 45 seconds the values before CastToInt are 1.5125,
        /// 30.75 and 45. Math.Abs makes a negative span give the same parts as a positive one.
        /// </summary>
        private string GetFormattedTime(TimeSpan timeSpan)
        {
            //// to ensure date is formatted
            //// double to int conversion - if not specified as int
            ////  will return double value more than 2 decimal place, e.g 30.00000001
            string result = ServerApplication.Strings.LoadLocalString(TotalTime, this,
                                                                      Converter.CastToInt(Math.Abs(timeSpan.TotalHours)).ToString(),
                                                                      Converter.CastToInt(Math.Abs(timeSpan.TotalMinutes)%60).ToString(),
                                                                      Converter.CastToInt(Math.Abs(timeSpan.TotalSeconds)%60).ToString());
            return result;
        }

        private Result GetFormControlValue(string p_ControlID, ref bool p_ControlValue)
        {
            var res = Result.Success;
            // Reads the control under its decorated name. A null value adds NOTFOUNDControl and
            // leaves the ref argument unchanged; a value that is not a bool makes the cast throw.
            var value = GetControlValue(GetDecoratedName(p_ControlID));
            if (value != null)
            {
                p_ControlValue = (bool) value;
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Control " + p_ControlID + " value is null in GetFormControlValue");
            }
            return res;
        }

        private Result GetFormControlValue(string p_ControlID, ref DateTime p_ControlValue)
        {
            var res = Result.Success;
            // Convert.ToDateTime parses a string value with the current culture, so an unparsable
            // string throws FormatException rather than producing an error result.
            var value = GetControlValue(GetDecoratedName(p_ControlID));
            if (value != null)
            {
                p_ControlValue = Convert.ToDateTime(value);
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Control " + p_ControlID + " value is null in GetFormControlValue");
            }
            return res;
        }

        /// <summary>
        /// This method is to choose the schedule type according to combo box.
        /// </summary>
        /// <param name="penaltyRun">The running Penalty</param>
        /// <returns>Result of the method</returns>
        private Result CreateSchedulePenaltyRun(IPenalty penaltyRun)
        {
            // Reschedules the given run in place rather than building a new one. The schedule type
            // is reset to Now; when the method is Schedule (1) SetPenaltyRunTimeSchedule sets the
            // typed date, which also goes in the success message, otherwise the message shows the
            // server's current date. UpdatePenaltySchedule then saves the schedule, and only a
            // run-now request is queued. A method other than 0 or 1 saves a Now schedule without
            // queuing it.
            var res = Result.Success;
            // by default
            penaltyRun.Schedule.TimeSchedule.ScheduleType = TimeScheduleType.Now;
            var currentDate = ServerApplication.GetDateNow();

            if (GetProcessingMethod() == (int) PenaltyRunSchedule.Schedule)
            {
                res += SetPenaltyRunTimeSchedule(penaltyRun);
                currentDate = penaltyRun.Schedule.TimeSchedule.StartingDate;
            }
            if (res.IsSuccess)
            {
                res += penaltyRun.UpdatePenaltySchedule();
                if (res.IsSuccess)
                {
                    
                    // update penalty information on infoviewer
                    SetControlValueContaining(StartDateTimeControl, penaltyRun.Schedule.TimeSchedule.StartingDate);

                    // display successful message
                    string localString = "SUCCESSFULLScheduled";
                    res += LoadLocalString(ref localString, localString);
                    res += OpenMessageBox(localString + currentDate, CmdShowMessageBox.MessageBoxType.Information);
                }

                // The run-now enqueue is attempted only when UpdatePenaltySchedule succeeded.
                if (res.IsSuccess && GetProcessingMethod() == 0)
                {
                    BatchManagerProxy.EnqueueWelririxBatchTask(penaltyRun.PenaltyKey, penaltyRun.Schedule);
                }
            }
            return res;
        }

        /// <summary>
        /// This is to get the selected processing method.
        /// </summary>
        /// <returns>Selected radio button</returns>
        private Int32 GetProcessingMethod()
        {
            // A value of 0 makes the callers in this class take the run-now path. An absent value
            // is treated as "0", and the literal text "null" is mapped to 0 before
            // Converter.CastToInt sees it; any other value is converted as given and compared with
            // PenaltyRunSchedule.Schedule in CreateSchedulePenaltyRun.
            object processMethod = GetControlValueContaining(PenaltyInfoviewerApplet.ProcessingMethodControl) ?? "0";

            //JIRA 72857
            const string NullString = "null";
            return (processMethod.ToString() == NullString) ? 0 : Converter.CastToInt(processMethod);
        }
        #region grid method

        /// <summary>
        /// bind specified data to the unique grid
        /// </summary>
        /// <param name="gridName">Name of the grid where Data is to be bound</param>
        /// <param name="data">The data to be bind</param>
        /// <returns>Result of the method</returns>
        private Result BindGrid(string gridName, object data)
        {
            Result res = Result.Success;

            // Grid controls
            Grid grid = this.FindControl(gridName) as Grid;
            // The grid is found by its plain name, not the decorated one, and AddData receives
            // whatever the caller supplies: a pager for bills and system exceptions, and the
            // objects from LoadUserExceptions and LoadBatchManagerLog for the other grids.
            if (grid != null)
            {
                res += grid.AddData(data);
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Grid control not found in BindGrid().");
            }

            return res;
        }
        #endregion
        #region Dynamic controls
        /// <summary>
        /// Adds a one-slot text template with format "{0}" at the given column and row of the
        /// parent, then puts a left-aligned label inside it. DynamicGUI keeps a current parent, so
        /// the calls must run in this order: parent first, then template, then the template as
        /// parent for the label. Afterwards the current parent stays on the template when
        /// isParentTextTemplate is true, otherwise returns to parentId; after a failure it stays
        /// wherever the last call left it.
        /// </summary>
        private Result CreateTextTemplateLabel(DynamicGUI dynamicGui, string parentId,
                                               string labelId, string textTemplateId,
                                               int templateWidth, string labelText, bool isParentTextTemplate,
                                               bool displayBullets, int labelWidth, int column, int row,
                                               string toolTipText)
        {
            Result res = Result.Success;

            dynamicGui.SetParent(parentId);
            res += dynamicGui.AddTextTemplate(textTemplateId, "{0}",
                                              templateWidth, displayBullets, column, row);
            if (res.IsSuccess)
            {
                dynamicGui.SetParent(textTemplateId);
                res += dynamicGui.AddLabel(labelId, labelText, NullDefault.StringDefault, true,
                                           DynamicGUI.ControlAlignment.Left, false, labelWidth, toolTipText);
            }

            // set the parent back
            if (res.IsSuccess)
            {
                if (isParentTextTemplate)
                {
                    dynamicGui.SetParent(textTemplateId);
                }
                else
                {
                    dynamicGui.SetParent(parentId);
                }
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Suffix for the count-based resources: only a count of exactly 1 gets no suffix, so 0
        /// also gives "s".
        /// </summary>
        private string IsPlural(int count)
        {
            return count == 1 ? "" : "s";
        }

        private Result RefreshProgressStatistics()
        {
            Result res = Result.Success;

            bool isReverseRunChecked = NullDefault.BoolDefault;

            // The reverse box chooses which component is reloaded: ticked means the reverse run
            // built by CreateReverseRun, otherwise the viewed run. A missing box value ends the
            // refresh with NOTFOUNDControl. The component is reloaded by key on every refresh, and
            // elapsed time is recalculated before the status branch is chosen.
            res += GetFormControlValue(ReverseCheckBoxControl, ref isReverseRunChecked);
            if (res.IsSuccess)
            {
                IPenalty penalty;
                //Check to update status for reverse run or not
                if (isReverseRunChecked)
                {
                    penalty = CompList.GetByID(PenaltyReverseRun) as IPenalty;
                }
                else
                {
                    penalty = CompList.GetByID(PenaltyRun) as IPenalty;
                }
                if (penalty != null)
                {
                    res += penalty.LoadByKey();
                    if (res.IsSuccess)
                    {
                        // Update the elapsed time
                        res += CalculateElapsedTime(penalty);
                        if (res.IsSuccess)
                        {
                            // Refresh picks one of three outcomes. An idle, completed or stopped task
                            // that is not Running redraws the whole Status tab. An errored task that is
                            // not Running disables Cancel and reports an error. Anything else,
                            // including Running, enables Cancel and updates the live counters.
                            if ((penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halting ||
                                 penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Stopping ||
                                 penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.None ||
                                 penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Stopped ||
                                 penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halted ||
                                 penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Completed)
                                && penalty.Schedule.TaskStatus != BatchTaskStatus.Running)
                            {
                                res += RenderStatusTab();
                            }
                            else if ((penalty.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Error ||
                                      penalty.Schedule.LastInvocationStatus ==
                                      BatchTaskLastInvocationStatus.SystemError)
                                     && penalty.Schedule.TaskStatus != BatchTaskStatus.Running)
                            {
                                res += DisableNavigationButton(CancelButtonControl, true);
                                if (!res.IsSuccess)
                                {
                                    return res;
                                }
                                // ProcessError adds an error result, so an errored task makes the
                                // whole refresh report failure after Cancel is disabled.
                                res += ProcessError();
                            }
                            else
                            {
                                res += DisableNavigationButton(CancelButtonControl, false);
                                if (res.IsSuccess)
                                {
                                    res += ProcessScheduleStatus(penalty);
                                }
                            }
                        }
                    }
                }
                else
                {
                    res += new Result(this, AppletResultCodes.NULLComponent,
                                      ResultSeverity.Error, "Penalty component is null in OnClickRefresh().");
                }
            }
            return res;
        }

        /// <summary>
        /// This method is to handle generation of selected Penalty.
        /// </summary>
        /// <returns>Result of the method</returns>
        public Result GeneratePenaltyRun()
        {
            // Only a reverse run can be generated from this form: with the reverse box clear the
            // NOTFOUNDSelectedActivity message is shown and nothing is created. After a successful
            // CreateReverseRun, wasGenerated is set before the confirmation message, so Generate
            // is disabled and the progress view swapped in even if that message fails.
            var res = Result.Success;
            bool isReverseRunChecked = NullDefault.BoolDefault;
            res += GetFormControlValue(ReverseCheckBoxControl, ref isReverseRunChecked);
            bool wasGenerated = NullDefault.BoolDefault;

            if (res.IsSuccess)
            {
                if (isReverseRunChecked)
                {
                    res += CreateReverseRun(Penalty);

                    if (res.IsSuccess)
                    {
                        wasGenerated = true;
                        res += DisplayMessage("ReverseRunGenerated", NullDefault.StringDefault, NullDefault.StringDefault
                            );
                    }
                }
                else
                {
                    res += DisplayMessage("NOTFOUNDSelectedActivity", NullDefault.StringDefault,
                                          NullDefault.StringDefault);
                }
            }
            if (wasGenerated)
            {
                res += DisableNavigationButton(PenaltyInfoviewerApplet.GenerateButtonControl, true);
                if (res.IsSuccess)
                {
                    res += SwapProgressStatistics();
                }
            }

            return res;
        }

        /// <summary>
        /// This method is to halt current running batch Penalty run
        /// </summary>
        /// <returns>Result of the method</returns>
        private Result HaltPenaltyRun()
        {
            Result res = Result.Success;
            bool endGracefully = true;
            string message = NullDefault.StringDefault;
            // Halts the component registered under PenaltyRun, whatever the reverse box shows. The
            // run is loaded first if needed, and HaltThisRun is called even when that load fails.
            // When it reports that the run did not end gracefully, the text it returns is used as
            // a resource id for DisplayMessage; blank text shows nothing.
            var penalty = CompList.GetByID(PenaltyRun) as IPenalty;
            if (penalty != null)
            {
                if (!penalty.IsLoaded)
                {
                    res += penalty.LoadByKey();
                }
                res += penalty.HaltThisRun(ref message, ref endGracefully);
                if (!endGracefully && message.Trim() != NullDefault.StringDefault)
                {
                    res += DisplayMessage(message, NullDefault.StringDefault, NullDefault.StringDefault);
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                  "Penalty Run component is NULL in HaltPenaltyRun()");
            }
            return res;
        }

        private Result SetPenaltyRunTimeSchedule(IPenalty penalty)
        {
            var res = Result.Success;
            // A start date box holding NullDefault.DateTimeDefault means no time was chosen, and
            // the server's current date is used. VerifyScheduleDate receives the date by ref and
            // can replace or reject it; only on success is ScheduleToRun asked to place the run. A
            // null box value stops the method with NOTFOUNDControl before the run is touched.
            var penaltyRunDateTime = NullDefault.DateTimeDefault;

            res += GetFormControlValue(StartDateTimeControl, ref penaltyRunDateTime);
            if (res.IsSuccess)
            {
                if (penaltyRunDateTime.Equals(NullDefault.DateTimeDefault))
                {
                    penaltyRunDateTime = ServerApplication.GetDateNow();
                }
                res += penaltyRunDateTime.VerifyScheduleDate(ref penaltyRunDateTime);

                if (res.IsSuccess)
                {
                    if (penalty != null)
                    {
                        
                            res += penalty.Schedule.Task.ScheduleToRun(penaltyRunDateTime, penalty.PenaltyKey, penalty.Schedule);
                        
                    }
                    else
                    {
                        res += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                          "PenaltyRun component is null in SetPenaltyRunTimeSchedule");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// RenderStatusTab will fill the display with the normal control set for the InfoViewer Status Tab
        /// </summary>
        /// <param name="keys">objects to render</param>
        /// <returns>A result object</returns>
        private Result RenderStatusTab(params object[] keys)
        {
            Result res = Result.Success;

            // The tab name is saved first so that navigating to another run redraws this tab. With
            // keys, keys[0] names the tab inside the control that raised the event
            // (VContext.SourceID); without keys, as from DisplaySelectedPenaltyRunInformation and
            // RefreshProgressStatistics, tabStatus in the main tab pane is filled.
            this.SaveStateValue(CurrentTab, StatusTab);

            if (keys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(keys[0]),
                               PagePath + "/" + InfoviewerStatusTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabStatus", PagePath + "/" + InfoviewerStatusTabPage);
            }

            if (res.IsSuccess)
            {
                res += RenderEachSection();
                res += DisableNavigationButton(ScheduleButtonControl, false);
            }

            return res;
        }

        #region private render tab methods

        /// <summary>
        /// Sections render in the order status, details, exceptions, each only if the earlier ones
        /// succeeded. The parameter group area is hidden when the run's ScheduleKey is 1 or less; a
        /// missing area is ignored.
        /// </summary>
        private Result RenderEachSection()
        {
            Result res = Result.Success;

            res += DisplayStatusSection();
            if (res.IsSuccess)
            {
                res += DisplayDetailsSection();
            }
            if (res.IsSuccess)
            {
                res += DisplayExceptionSection();
            }

            GroupArea parameterArea = FindControl<GroupArea>(ParameterSection);

            if (res.IsSuccess && parameterArea != null && Penalty.Schedule.ScheduleKey <= 1)
            {
                parameterArea.Visible = false;
            }
            return res;
        }

        /// <summary>
        /// method to display Status Section
        /// </summary>
        /// <returns>Result of the method</returns>
        private Result DisplayStatusSection()
        {
            var res = Result.Success;

            // SetProgressControlId must run before DisplayActivityStatus: for a Running task
            // DisplayActivityStatus reaches SwapProgressControl through RunIsRunning, and that
            // reads the DecoratorId saved here.
            res += CheckIfReverseRun();

            if (res.IsSuccess)
            {
                res += SetProgressControlId();
            }
            if (res.IsSuccess)
            {
                bool isResumeApplicable = NullDefault.BoolDefault;
                res += Penalty.CheckIfResumeApplicable(ref isResumeApplicable);
                if (res.IsSuccess)
                {
                    if (isResumeApplicable)
                    {
                        string[] controlNames;
                        controlNames = new[]
                            {
                                PenaltyInfoviewerApplet.ReverseCheckBoxControl
                            };
                        res += EnablePenaltyRunActivityParameters(controlNames, false);
                    }
                }
                // ResumeMode is saved even when CheckIfResumeApplicable failed, in which case the
                // default value is stored; OnClickReverse reads it later.
                this.SaveStateValue(ResumeMode, isResumeApplicable);
                if (res.IsSuccess)
                {
                    // Cancel is enabled when a scheduled task (ScheduleKey above 1) is Running, or
                    // when ScheduleKey is exactly 1 and no stop time is recorded; in resume mode
                    // and in every other case it is disabled.
                    if (isResumeApplicable)
                    {
                        res += DisableNavigationButton(CancelButtonControl, true);
                    }
                    else if ((Penalty.Schedule.ScheduleKey > 1 && Penalty.Schedule.TaskStatus == BatchTaskStatus.Running)
                             || (Penalty.Schedule.ScheduleKey == 1
                                 && Penalty.StopDateTime == NullDefault.DateTimeDefault))
                    {
                        res += DisableNavigationButton(CancelButtonControl, false);
                    }
                    else
                    {
                        res += DisableNavigationButton(CancelButtonControl, true);
                    }
                    if (res.IsSuccess)
                    {
                        res += DisplayActivityStatus(Penalty);
                    }
                }
            }
            return res;
        }

        private Result SetProgressControlId()
        {
            var res = Result.Success;
            try
            {
                var ctrlBillType = FindControl(BillTypeControl) as EditBox;
                if (ctrlBillType == null)
                {
                    return new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error,
                                      "Control Bill Type edit box is null in SetProgressControlId");
                }
                // The client-id prefix in front of the bill type box is saved as DecoratorId.
                // SwapProgressControl later adds this prefix to the progress control's name. When
                // the name sits at position 0 or is absent, nothing is saved and the prefix stays
                // empty.
                int i = ctrlBillType.ClientID.IndexOf(BillTypeControl);
                if (i > 0)
                {
                    // For a ClientID of ctl00_main_ebBillType the index is 11 and ctl00_main_ is
                    // saved, so SwapProgressControl later swaps ctl00_main_uccPenaltyRunProgress.
                    this.SaveStateValue(DecoratorId, ctrlBillType.ClientID.Substring(0, i));
                }
            }
            catch (Exception e)
            {
                // Any exception from reading the control or saving state becomes an
                // EXCEPTIONSystem result instead of propagating.
                res += new Result(AppletResultCodes.EXCEPTIONSystem, ResultSeverity.Error, e);
            }
            return res;
        }

        /// <summary>
        /// Builds the status lines in the StatusSection group area with DynamicGUI. The run-time
        /// state is reset first, so the total shown covers only this drawing's start-to-stop span.
        /// DetermineStateOfRun writes the state line, and DisplayPenaltyRunTime then adds total
        /// time and rate in column 2. A missing group area skips everything and still returns
        /// success.
        /// </summary>
        private Result DisplayActivityStatus(IPenalty penaltyRun)
        {
            var res = Result.Success;

            // reset the total time running
            ResetStateValue();

            // Find the group area to populate
            GroupArea groupArea = FindControl(StatusSection) as GroupArea;
            if (groupArea != null)
            {
                var renderer = new DynamicGUI(groupArea);

                // A run with no StartDateTime shows the web server's current time as its start.
                var startDate = penaltyRun.StartDateTime != NullDefault.DateTimeDefault
                                    ? penaltyRun.StartDateTime : DateTime.Now;
                var stopDate = GetStopDateTime(penaltyRun);

                res += DetermineStateOfRun(penaltyRun, renderer);
                if (res.IsSuccess)
                {
                    // display start time
                    string lblId = "lblActivityType";
                    string tmpId = "tmpActivityType";
                    // The Started/Completed lines and the running total appear only for a finished,
                    // completed or idle invocation, or when ScheduleKey is 1. The inner check then excludes
                    // a task that is still Running.
                    if (penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.None ||
                        penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Stopped
                        || penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halted
                        || penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Error
                        || penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Completed
                        || penaltyRun.Schedule.ScheduleKey == 1)
                    {
                        if (penaltyRun.Schedule.TaskStatus != BatchTaskStatus.Running)
                        {
                            string start = ServerApplication.Strings.LoadLocalString(Started, this,
                                                                                     startDate.ToShortDateString(),
                                                                                     startDate.ToShortTimeString(),
                                                                                     GetEmployeeName(
                                                                                         penaltyRun.InitiatedBy.Name));
                            res += CreateTextTemplateLabel(renderer, StatusSection, lblId, tmpId, 345, start, true, true, 0, 1, 0, "");
                            // display stop time 
                            if (res.IsSuccess && penaltyRun.Schedule.TaskStatus != BatchTaskStatus.Running)
                            {
                                string stop =
                                    ServerApplication.Strings.LoadLocalString(Completed, this,
                                                                              stopDate.ToShortDateString(),
                                                                              stopDate.ToShortTimeString());
                                res += CreateTextTemplateLabel(renderer, StatusSection, lblId + "_1", tmpId + "_1", 345,
                                                               stop, true, true, 0, 1, 1, "");
                            }

                            // check the total run time 
                            if (res.IsSuccess)
                            {
                                // Because ResetStateValue ran above, the total is just stop minus
                                // start: a 09:00 start and 10:30 stop store 90 minutes, which is
                                // 54,000,000,000 ticks.
                                UpdateTotalRunTime(startDate, stopDate);
                            }
                        }
                    }
                    if (res.IsSuccess)
                    {
                        res += DisplayPenaltyRunTime(penaltyRun, renderer);
                    }
                    renderer.SetParent(PenaltyInfoviewerApplet.StatusSection);
                }
            }
            return res;
        }

        /// <summary>
        /// Picks one status line: a Halting, WaitingForRetry, Stopping or SystemError invocation
        /// whose task is not Running gets the halted line; otherwise a Running task goes to
        /// RunIsRunning and anything else to RunIsNotRunning, which may add nothing.
        /// </summary>
        private Result DetermineStateOfRun(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            var res = Result.Success;
            if ((penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Halting ||
                penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.WaitingForRetry
                || penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.Stopping ||
                penaltyRun.Schedule.LastInvocationStatus == BatchTaskLastInvocationStatus.SystemError)
                && penaltyRun.Schedule.TaskStatus != BatchTaskStatus.Running)
            {
                res += HideShowOnError(penaltyRun, dynamicGui);
            }
            else
            {
                if (penaltyRun.Schedule.TaskStatus == BatchTaskStatus.Running)
                {
                    res += RunIsRunning(penaltyRun, dynamicGui);
                }
                else
                {
                    res += RunIsNotRunning(penaltyRun, dynamicGui);
                }
            }
            return res;
        }

        private Result HideShowOnError(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            Result res = Result.Success;
            // The halted line uses the date the run was initiated, not its start or stop time,
            // plus the initiator's name formatted by GetEmployeeName.
            string start = ServerApplication.Strings.LoadLocalString(IsHalted, this,
                                                                     penaltyRun.InitiatedDateTime.ToShortDateString(),
                                                                     GetEmployeeName(penaltyRun.InitiatedBy.Name));
            res += CreateTextTemplateLabel(dynamicGui, StatusSection, "lblHalted", "ttHalted", 345, start, false, true, 320, 1, 0, "");

            return res;
        }

        private string GetEmployeeName(string name)
        {
            // A name equal to NullDefault.StringDefault yields NullDefault.StringDefault, so the
            // templates get no name text instead of a formatted ShowName.
            string userName = NullDefault.StringDefault;
            if (name != NullDefault.StringDefault)
            {
                userName = ServerApplication.Strings.LoadLocalString(ShowName, this, name);
            }
            return userName;
        }

        private Result HideShowOnReverse()
        {
            Result res = Result.Success;
            return res;
        }

        private Result RunIsRunning(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            Result res = Result.Success;

            // Shows when the run started, then swaps in the live progress control and disables
            // Generate while the task runs.
            var initialDate = penaltyRun.StartDateTime != NullDefault.DateTimeDefault
                                  ? penaltyRun.StartDateTime
                                  : DateTime.Now;
            string start = ServerApplication.Strings.LoadLocalString(Started, this,
                                                                     initialDate.ToShortDateString(),
                                                                     initialDate.ToShortTimeString(),
                                                                     GetEmployeeName(penaltyRun.InitiatedBy.Name));
            res += CreateTextTemplateLabel(dynamicGui, StatusSection, "lblSchedule", "ttSchedule", 345, start, false, true, 320, 1, 0, "");

            // update the controls with values.
            if (res.IsSuccess)
            {
                res += SwapProgressStatistics();
            }

            // Disable the generate button
            if (res.IsSuccess)
            {
                res += DisableNavigationButton(PenaltyInfoviewerApplet.GenerateButtonControl, true);
            }
            return res;
        }

        private Result RunIsNotRunning(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            Result res = Result.Success;
            // Adds a line only for a run whose last invocation is not None, Stopped, Halted or
            // Error, whose task is Scheduled, Initialized or NotScheduled, whose ScheduleKey is
            // not 1, and whose starting date is still after the server's current date. Such a run
            // shows its scheduled time and has Generate disabled; any other non-running run gets
            // no status line here.
            if (penaltyRun.Schedule.LastInvocationStatus != BatchTaskLastInvocationStatus.None &&
                penaltyRun.Schedule.LastInvocationStatus != BatchTaskLastInvocationStatus.Stopped
                && penaltyRun.Schedule.LastInvocationStatus != BatchTaskLastInvocationStatus.Halted &&
                penaltyRun.Schedule.LastInvocationStatus != BatchTaskLastInvocationStatus.Error)
            {
                if (penaltyRun.Schedule.TaskStatus == BatchTaskStatus.Scheduled ||
                    penaltyRun.Schedule.TaskStatus == BatchTaskStatus.Initialized
                    || penaltyRun.Schedule.TaskStatus == BatchTaskStatus.NotScheduled)
                {
                    if (penaltyRun.Schedule.ScheduleKey != 1 &&
                        DateTime.Compare(
                            penaltyRun.Schedule.TimeSchedule.StartingDate, ServerApplication.GetDateNow()) > 0)
                    {
                        string start = ServerApplication.Strings.LoadLocalString(IsScheduled, this,
                                                                                 penaltyRun.Schedule.TimeSchedule.
                                                                                     StartingDate.ToShortDateString(),
                                                                                 penaltyRun.Schedule.TimeSchedule.
                                                                                     StartingDate.ToShortTimeString(),
                                                                                 GetEmployeeName(
                                                                                     penaltyRun.InitiatedBy.Name));
                        res += CreateTextTemplateLabel(dynamicGui, StatusSection,
                                                       "lblSchedule", "ttSchedule", 345, start,
                                                       false, true, 320, 1, 0, "");

                        // Disable the generate button
                        if (res.IsSuccess)
                        {
                            res += DisableNavigationButton(PenaltyInfoviewerApplet.GenerateButtonControl, true);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// This method is to swap the Penalty Run's Progress
        /// </summary>
        private Result SwapProgressStatistics()
        {
            Result res = Result.Success;
            bool isResumeApplicable = NullDefault.BoolDefault;
            // Reads resume status from the PenaltyRun component, even when called after a reverse
            // run is generated. The reverse box is disabled in every case; the progress control is
            // swapped in only when the run is not resumable, and a failed resume check also
            // prevents the swap.
            var penalty = CompList.GetByID(PenaltyRun) as IPenalty;
            res += penalty.CheckIfResumeApplicable(ref isResumeApplicable);

            string[] controlNames = new[]
                {
                    ReverseCheckBoxControl
                };
            res += EnablePenaltyRunActivityParameters(controlNames, false);

            if (res.IsSuccess && !isResumeApplicable)
            {
                res += SwapProgressControl();
            }
            return res;
        }

        /// <summary>
        /// swap progress control .
        /// </summary>
        /// <returns>Result of the method</returns>
        private Result SwapProgressControl()
        {
            Result res = Result.Success;
            string decoratorId = NullDefault.StringDefault;
            GetStringStateValue(DecoratorId, ref decoratorId);
            // The saved DecoratorId prefix turns the short control name into the rendered client
            // id; with none saved, decoratorId keeps NullDefault.StringDefault.
            res += this.SwapView(decoratorId + ProgressSwapControl, PagePath + "/" + ProgressPage);
            return res;
        }

        private DateTime GetStopDateTime(IPenalty penaltyRun)
        {
            // A recorded StopDateTime wins. Without one, a run whose start lies in the future
            // stops at its start, giving a span of zero, and any other run's span ends at the web
            // server's current time: started 09:00, no stop, now 09:40 gives 40 minutes.
            var stopDate = DateTime.Now;
            if (penaltyRun.StopDateTime != NullDefault.DateTimeDefault)
            {
                stopDate = penaltyRun.StopDateTime;
            }
            else
            {
                if (penaltyRun.StartDateTime > DateTime.Now)
                {
                    stopDate = penaltyRun.StartDateTime;
                }
            }
            return stopDate;
        }

        private void UpdateTotalRunTime(DateTime startDate, DateTime stopDate)
        {
            var startStopDifference = new TimeSpan(stopDate.Ticks - startDate.Ticks);
            long totalTimeInTicks = 0;
            GetLongStateValue(TotalRunTime, ref totalTimeInTicks);
            totalTimeInTicks += startStopDifference.Ticks;
            this.SaveStateValue(TotalRunTime, totalTimeInTicks);
        }

        private Result DisplayPenaltyRunTime(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            Result res = Result.Success;

            var canDisplay = false;
            // The DisplayTotalRunTime flag is set to true on first call; the totals below are
            // drawn whether or not it was already set.
            GetBoolStateValue(DisplayTotalRunTime, ref canDisplay);
            if (!canDisplay)
            {
                this.SaveStateValue(DisplayTotalRunTime, true);
            }
            res += DisplayTotalPenaltyChargesAndTime(penaltyRun, dynamicGui);
            return res;
        }

        private Result DisplayTotalPenaltyChargesAndTime(IPenalty penaltyRun, DynamicGUI dynamicGui)
        {
            Result res = Result.Success;
            // Reads the tick total saved by UpdateTotalRunTime; when no span was added, as for a
            // running task, it is the value stored by ResetStateValue. Both lines go in column 2,
            // rows 0 and 1, without bullets, and RunAverage feeds both templates.
            long totalTimeInTicks = 0;
            GetLongStateValue(TotalRunTime, ref totalTimeInTicks);

            string totalTime = ServerApplication.Strings.LoadLocalString(TotalRunTimeTitle, this,
                                                                         GetFormattedTime(
                                                                             new TimeSpan(totalTimeInTicks)),
                                                                         Converter.CastToString(
                                                                             penaltyRun.RunAverage));

            string averageTime = ServerApplication.Strings.LoadLocalString(AccountsPerMinute, this,
                                                                           Converter.CastToString(
                                                                               penaltyRun.RunAverage));


            res += CreateTextTemplateLabel(dynamicGui, StatusSection,
                                           "lblRunTimeValue", "ttRunTimeValue",
                                           345, totalTime, true, false, 0, 2, 0, "");

            res += CreateTextTemplateLabel(dynamicGui, StatusSection,
                                           "lblAcctsPerMinValue", "ttAcctsPerMinValue",
                                           345, averageTime, true, false, 0, 2, 1, "");
            return res;
        }

        private Result EnablePenaltyRunActivityParameters(IEnumerable<string> controls, bool enabled)
        {
            Result res = Result.Success;
            foreach (var control in controls)
            {
                // Queues one enabled-attribute command per control name, decorated first; a failed
                // command is added to the result but the loop still sends the rest.
                res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(control),
                                                                  "enabled", enabled));
            }
            return res;
        }

        private void ResetStateValue()
        {
            // Called at the start of each status drawing so run time does not accumulate across
            // refreshes; TotalRunTime is stored as a double here and read back as a long by
            // GetLongStateValue.
            this.SaveStateValue(TotalRunTime, NullDefault.DoubleDefault);
            this.SaveStateValue(DisplayTotalRunTime, false);
        }

        private Result CalculateElapsedTime(IPenalty penalty)
        {
            Result res = Result.Success;

            double duration = NullDefault.DoubleDefault;
            DateTime endTime = NullDefault.DateTimeDefault;

            // GetTotalTimeElapsed fills both the end time and the duration; on failure neither
            // state value changes. CompletionTime uses 12-hour form with the AM/PM designator, so
            // 14:05 becomes 02:05 PM in an English culture.
            res += penalty.GetTotalTimeElapsed(ref endTime, ref duration);
            if (res.IsSuccess)
            {
                // extract the elapsed time from the total time elapsed
                var elapsedHours = Math.Floor(Math.Ceiling(duration)/60);
                // The duration from GetTotalTimeElapsed is treated as minutes. It is rounded up,
                // then split into whole hours and minutes. Example: 135.2 gives "2 Hours and 16
                // Minutes", 59.2 gives "1 Hours and 0 Minutes".
                var elapsedMinutes = Math.Ceiling(duration)%60;

                var totalTimeElapsed = elapsedHours + " Hours and " + elapsedMinutes + " Minutes";
                this.SaveStateValue(ElapsedTime, totalTimeElapsed);
                this.SaveStateValue(CompletionTime, endTime.ToString("hh:mm tt"));
            }

            return res;
        }

        private Result ProcessError()
        {
            Result res = Result.Success;
            // Produces only an error result telling the user to close and restart; nothing in the
            // run is changed.
            res += new Result(this, AppletResultCodes.EXCEPTIONPenaltyRun, ResultSeverity.Error,
                              "Error occurred in Penalty process. Close and restart Penalty.");
            return res;
        }

        private Result ProcessScheduleStatus(IPenalty penalty)
        {
            var res = Result.Success;

            // A Running task gets live figures; any other task shows a short status text and sets
            // the processed and total labels to NullDefault.IntDefault.
            if (penalty.Schedule.TaskStatus == BatchTaskStatus.Running)
            {
                res += CalculateRunningValues(penalty);
            }
            else
            {
                string status = NullDefault.StringDefault;
                // The status text is blank for any other non-running state.
                if (penalty.Schedule.TaskStatus == BatchTaskStatus.NotScheduled
                    || penalty.Schedule.TaskStatus == BatchTaskStatus.Scheduled
                    || penalty.Schedule.TaskStatus == BatchTaskStatus.Initialized)
                {
                    status = " ...Scheduled.";
                }
                else if (penalty.Schedule.TaskStatus == BatchTaskStatus.Initializing)
                {
                    status = "Intializing...";
                }
                else if (penalty.Schedule.TaskStatus == BatchTaskStatus.Halted
                         || penalty.Schedule.TaskStatus == BatchTaskStatus.Halting)
                {
                    status = "Halting...";
                }
                // Populate the static controls
                res += SetControlValueContaining(PercentProgressControl, status);
                res += SetControlValueContaining(AccountsProcessedControl, NullDefault.IntDefault);
                res += SetControlValueContaining(TotalAccountsControl, NullDefault.IntDefault);
            }
            return res;
        }

        private Result CalculateRunningValues(IPenalty penalty)
        {
            var res = Result.Success;
            // Until at least one account is processed only "Running..." is shown. After that the
            // percentage is processed over total times 100, rounded up: 250 of 1,000 gives 25 %,
            // and 1 of 3 gives 33.3, shown as 34 %.
            var progress = "Running...";

            // Which value should we display
            if (penalty.NumberOfAccounts > 0)
            {
                res += SetControlValueContaining(AccountsPerMinuteControl, penalty.RunAverage);
                res += SetControlValueContaining(AccountsProcessedControl, penalty.NumberOfAccounts);
                res += SetControlValueContaining(TotalAccountsControl, penalty.TotalNumberOfAccounts);
                res += SetElapsedandRemainingTimes(penalty);

                // Progress is always total Penalty runs / number processed
                if (res.IsSuccess)
                {
                    decimal percentComplete = 0;
                    if (penalty.NumberOfAccounts > 0)
                    {
                        percentComplete = penalty.NumberOfAccounts/(decimal) penalty.TotalNumberOfAccounts*100;
                    }
                    else
                    {
                        if (penalty.NumberOfAccounts.Equals(NullDefault.IntDefault))
                        {
                            percentComplete = 100;
                        }
                    }
                    res += SetControlValueContaining(PercentProgressControl, Math.Ceiling(percentComplete) + " %");
                }
            }
            else
            {
                res += SetControlValueContaining(PercentProgressControl, progress);
            }
            return res;
        }

        private Result SetElapsedandRemainingTimes(IPenalty penalty)
        {
            var res = Result.Success;
            var elapsedTimeString = string.Empty;
            var timeLeftString = string.Empty;

            // Elapsed time is measured from the run's StartDateTime to the web server's clock.
            // Whole hours are counted from the total, so days are included.
            var elapsed = DateTime.Now - penalty.StartDateTime;
            // With no total accounts both labels are set to empty strings. Elapsed time is whole
            // hours of the total plus the Minutes component, so 26 hours 5 minutes 40 seconds
            // shows 26 Hours and 5 Minutes.
            if (penalty.TotalNumberOfAccounts > 0)
            {
                var timeElapsedHr = Math.Floor(elapsed.TotalHours);
                var timeElapsedMin = elapsed.Minutes;
                elapsedTimeString = timeElapsedHr + " Hours and " + timeElapsedMin + " Minutes";

                var totalAccounts = (decimal) penalty.TotalNumberOfAccounts;
                var processedAccounts = penalty.NumberOfAccounts + penalty.NumberOfExceptions;
                var accountsLeftToProcess = totalAccounts - processedAccounts;
                // Projected time left scales elapsed time by the ratio of unprocessed to processed
                // accounts, where exceptions count as processed. Example: 30 minutes elapsed with
                // 300 of 1,200 accounts handled gives 30 × (900 / 300) = 90 minutes. The total
                // minutes are scaled, then split, so 1 hour 30 minutes scaled by 1.5 shows
                // "2 Hours and 15 Minutes".
                var timeLeftTotalMin = (decimal)elapsed.TotalMinutes*(accountsLeftToProcess/processedAccounts);
                var timeLeftHr = Math.Floor(timeLeftTotalMin/60);
                var timeLeftMin = Math.Floor(timeLeftTotalMin%60);
                timeLeftString = timeLeftHr + " Hours and " + timeLeftMin + " Minutes";
            }

            res += SetControlValueContaining(ElapsedTimeControl, elapsedTimeString);
            res += SetControlValueContaining(TimeLeftControl, timeLeftString);
            return res;
        }

        /// <summary>
        /// Method to Display Details section
        /// </summary>
        /// <returns>Result</returns>
        private Result DisplayDetailsSection()
        {
            var res = Result.Success;

            // Find the group area to populate
            GroupArea groupArea = FindControl(DetailSection) as GroupArea;
            if (groupArea != null)
            {
                // A reverse run uses the Reversed resource texts and multiplies TotalAmount by -1
                // before currency formatting, so 125.50 is formatted as -125.50 in the current
                // culture's currency pattern.
                var isReverse = Penalty.RunType == PenaltyRunType.Reverse;
                string numOfAccounts = ServerApplication.Strings.LoadLocalString(
                    isReverse ? NumberOfAccountsReversed : NumberOfAccounts, this,
                    Converter.CastToString(Penalty.NumberOfAccounts),
                    IsPlural(Penalty.NumberOfAccounts));
                if (res.IsSuccess)
                {
                    res += SetControlValue("lblTotalAccounts", numOfAccounts);
                }
                string bills =
                    ServerApplication.Strings.LoadLocalString(
                        isReverse ? PenaltyChargesReversed : PenaltyCharges, this,
                        ((isReverse ? -1 : 1)*Penalty.TotalAmount).ToString("C"));

                if (res.IsSuccess)
                {
                    res += SetControlValue("lblTotalPenaltyCharges", bills);
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Status GroupArea not found in DisplayDetailsSection().");
            }

            return res;
        }

        /// <summary>
        /// Method to display exception section
        /// </summary>
        /// <returns>Result of the method</returns>
        private Result DisplayExceptionSection()
        {
            var res = Result.Success;

            // Find the group area to populate
            GroupArea groupArea = FindControl(ExceptionSection) as GroupArea;
            if (groupArea != null)
            {
                // The whole exception group area is hidden when NumberOfExceptions is 0 or less.
                if (Penalty.NumberOfExceptions > 0)
                {
                    string exception = ServerApplication.Strings.LoadLocalString(NumberOfExceptions, this,
                                                                                 Converter.CastToString(
                                                                                     Penalty.NumberOfExceptions),
                                                                                 IsPlural(Penalty.NumberOfExceptions));
                    res += SetControlValue("lblTotalException", exception);
                }
                else
                {
                    groupArea.Visible = false;
                }
            }
            else
            {
                res += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error,
                                  "Status GroupArea not found in DisplayExceptionSection().");
            }

            return res;
        }

        /// <summary>
        /// Saves Bills as the current tab, fills it from keys[0] or tabBills as RenderStatusTab
        /// does, and binds the bills for this one run's key. Generate and Schedule are disabled;
        /// Cancel keeps whatever state it had.
        /// </summary>
        private Result RenderBillsTab(params object[] p_objKeys)
        {
            var res = Result.Success;

            // Save the current tab name
            this.SaveStateValue(CurrentTab, PenaltyInfoviewerApplet.BillsTab);

            if (p_objKeys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]),
                               PagePath + "/" + InfoviewerBillTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabBills", PagePath + "/" + InfoviewerBillTabPage);
            }

            if (res.IsSuccess)
            {
                FreeFormPager pager = null;
                var ids = new List<int>();
                ids.Add(Penalty.PenaltyKey);
                res += RetrieveBills(ids, out pager);

                if (res.IsSuccess)
                {
                    res += BindGrid(BillsGridControl, pager);
                }
            }

            if (res.IsSuccess)
            {
                res += DisableNavigationButton(GenerateButtonControl, true);
                res += DisableNavigationButton(ScheduleButtonControl, true);
            }
            return res;
        }

        public Result OnClickCommentsTab(params object[] p_objKeys)
        {
            var res = Result.Success;
            res += RenderCommentsTab(p_objKeys);
            return res;
        }

        /// <summary>
        /// Only loads the comments control; Generate, Schedule and Cancel are all disabled while
        /// this tab is shown.
        /// </summary>
        private Result RenderCommentsTab(params object[] p_objKeys)
        {
            var res = Result.Success;

            // Save the current tab name
            this.SaveStateValue(CurrentTab, PenaltyInfoviewerApplet.CommentsTab);

            if (p_objKeys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]),
                               PagePath + "/" + InfoviewerCommentTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabComments", PagePath + "/" + InfoviewerCommentTabPage);
            }

            if (res.IsSuccess)
            {
                res += DisableNavigationButton(GenerateButtonControl, true);
                res += DisableNavigationButton(ScheduleButtonControl, true);
                res += DisableNavigationButton(CancelButtonControl, true);
            }
            return res;
        }

        /// <summary>
        /// Lists bills for every run in Penalty.Penaltys, the collection CreatePenalty adds each
        /// reverse run to, through one pager. With no reverse runs an empty key list goes to
        /// LoadPenaltyBills.
        /// </summary>
        private Result RenderReversedTab(params object[] p_objKeys) 
        {
            var res = Result.Success;

            // Save the current tab name
            this.SaveStateValue(PenaltyInfoviewerApplet.CurrentTab, PenaltyInfoviewerApplet.ReverseTab);

            if (p_objKeys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]),
                               PagePath + "/" + ReverseTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabReversed", PagePath + "/" + ReverseTabPage);
            }
            if (res.IsSuccess)
            {
                var ids = new List<int>();

                FreeFormPager pager = null;

                foreach (IPenalty run in Penalty.Penaltys)
                {
                    ids.Add(run.PenaltyKey);
                }

                res += RetrieveBills(ids, out pager);

                if (res.IsSuccess)
                {
                    res += BindGrid(ReversedPenaltyControl, pager);
                }
            }
            if (res.IsSuccess)
            {
                res += DisableNavigationButton(ScheduleButtonControl, true);
                res += DisableNavigationButton(GenerateButtonControl, true);
                res += DisableNavigationButton(CancelButtonControl, true);
            }
            return res;
        }
        
        /// <summary>
        /// Saves Exception as the current tab, loads both exception grids, and disables all three
        /// action buttons.
        /// </summary>
        private Result RenderExceptionTab(params object[] p_objKeys)
        {
            var res = Result.Success;

            // Save the current tab name
            this.SaveStateValue(PenaltyInfoviewerApplet.CurrentTab, PenaltyInfoviewerApplet.ExceptionTab);

            if (p_objKeys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(p_objKeys[0]),
                               PagePath + "/" + InfoviewerExceptionTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabExceptions", PagePath + "/" + InfoviewerExceptionTabPage);
            }

            if (res.IsSuccess)
            {
                res += LoadPenaltyExceptions();
            }

            if (res.IsSuccess)
            {
                res += DisableNavigationButton(ScheduleButtonControl, true);
                res += DisableNavigationButton(GenerateButtonControl, true);
                res += DisableNavigationButton(CancelButtonControl, true);
            }
            return res;
        }

        /// <summary>
        /// User exceptions bind first; the system-exception pager is requested only after that bind
        /// succeeds. The BeforePage handler is attached before binding, so page requests from the
        /// grid go through it.
        /// </summary>
        private Result LoadPenaltyExceptions()
        {
            var res = Result.Success;

            res += BindGrid(ExceptionsGridControl, Penalty.LoadUserExceptions());

            if (res.IsSuccess)
            {
                FreeFormPager pager = Billing.BillingCommon.ProcessLog.GetSystemExceptions(Penalty.PenaltyKey, UserExceptionProcessType.Billing);
                pager.BeforePage += OnBeforeSystemExceptionGridPage;
                res += BindGrid(SystemExceptionsGridControl, pager);
            }

            return res;
        }

        /// <summary>
        /// Turns the pager's first sort entry into an ORDER BY clause, but only when its field
        /// matches a column id in the system-exception grid state; an unmatched field leaves
        /// OrderBy as it was. Any exception inside, including one from reading the grid state,
        /// becomes an error Result thrown as a ResultException, since this handler cannot return a
        /// Result.
        /// </summary>
        public void OnBeforeSystemExceptionGridPage(object sender, PagerEventArgs e)
        {
            var res = Result.Success;

            try
            {
                var gridState = GetControlValContaining<GridState>(SystemExceptionsGridControl);
                var pager = sender as FreeFormPager;

                if (pager != null && pager.CurrentSort != null && pager.CurrentSort.Length > 0)
                {
                    var orderField = pager.CurrentSort[0].Field;

                    foreach (GridColumn gColumn in gridState.Columns)
                    {
                        if (orderField == gColumn.ID)
                        {
                            if (pager.CurrentSort[0].Direction == OrderByDirection.Ascending)
                            {
                                pager.OrderBy = string.Format(_SortAsc, gColumn.ID);
                            }
                            else
                            {
                                pager.OrderBy = string.Format(_SortDesc, gColumn.ID);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = new Result(-1, ResultSeverity.Error, ex);
            }

            if (!res.IsSuccess)
            {
                throw new ResultException(res);
            }
        }

        /// <summary>
        /// Saves Log as the current tab, binds the batch manager log for the viewed run, and
        /// disables all three action buttons.
        /// </summary>
        private Result RenderBatchLogTab(params object[] keys)
        {
            var res = Result.Success;

            // Save the current tab name
            this.SaveStateValue(PenaltyInfoviewerApplet.CurrentTab, PenaltyInfoviewerApplet.LogTab);
            if (keys.Length > 0)
            {
                res += FillTab(VContext.SourceID, Converter.CastToString(keys[0]),
                               PagePath + "/" + BatchLogTabPage);
            }
            else
            {
                res += FillTab(TabPaneControl, "tabLogs",
                               PagePath + "/" + BatchLogTabPage);
            }

            if (res.IsSuccess)
            {
                res += LoadBatchLogs();
            }

            if (res.IsSuccess)
            {
                res += DisableNavigationButton(ScheduleButtonControl, true);
                res += DisableNavigationButton(GenerateButtonControl, true);
                res += DisableNavigationButton(CancelButtonControl, true);
            }
            return res;
        }

        private Result LoadBatchLogs()
        {
            var res = Result.Success;

            res += BindGrid(BatchLogGridControl, Penalty.LoadBatchManagerLog());

            return res;
        }
        #endregion

        #endregion

        #region AppletResultCodes enum
        /// <summary>
        /// Codes attached to the Result objects this applet creates, so callers can tell missing
        /// components, missing controls, bad keys and failed steps apart.
        /// </summary>
        public struct AppletResultCodes
        {
            public const long NULLComponent = 1;
            public const long EXCEPTIONPenaltyRun = 3;
            public const long FAILEDGeneric = 4;
            public const long EXCEPTIONSystem = 5;
            public const long NOTFOUNDData = 6;
            public const long FAILEDLoad = 7;
            public static long NOTFOUNDControl = 0;
            public static long INVALIDPenaltyRunKey = 2;
        }
        #endregion

        #region PenaltyRun controls and inputs
        /// <summary>
        /// PenaltyRun list view control's constants
        /// </summary>
        private enum PenaltyRunSchedule
        {
            /// <summary>
            /// CreateSchedulePenaltyRun compares GetProcessingMethod with Schedule; a selection of
            /// 0, which has no member here, is the run-now choice.
            /// </summary>
            Schedule = 1,
            Timeout = 2
        };
        #endregion
    }
}
