/*
 * Keeps one PenaltyTaskCondition in applet state under the PenaltyRunTaskCondition key and moves
 * it between that state, an XML string and the page's edit boxes. TaskConfig serializes the stored
 * condition or deserializes a supplied one. InitialLoad pushes a stored condition onto the
 * controls through SetControlValues. OnValidate and GetCondition read the boxes back through
 * GetControlValues, which checks each entry against billing components before saving. A blank bill
 * type or route is kept as key 1, and a blank cycle, group or subgroup as "****". Both
 * placeholders are left out when the boxes are filled. The bill type and route popups write their
 * chosen row into the matching box.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Attributes;
using Welririx.Core.Business;
using Welririx.Core.BatchProcessing;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
	[TransactionCode("MSJCD1032")]
    [GUID("124D9960-25AA-4aeb-9537-29EBE78738FA")]
	public partial class CreatePenaltyRunTaskManagerApplet: ContainedVisualApplet, ICalendarBasedTaskApplet
	{
		#region Variables
        /// <summary>
        /// Name of the page control. PageUrl appends it to PagePath, and TaskConfigPageName returns
        /// it unchanged.
        /// </summary>
        private string                                  m_PENALTYRUNTASKCONDITIONAscx = "CreatePenaltyRunTaskManager.ascx";
        /// <summary>
        /// Working copy of the condition. Each GetPenaltyRunStateValue call that passes this field
        /// as its out argument replaces it with the stored value, or with null when nothing is
        /// stored. It is therefore only current right after such a read or a save.
        /// </summary>
        private PenaltyTaskCondition                    m_PenaltyRunConfig = null;
        /// <summary>
        /// Error codes passed to ShowErrorMessage when a validator finds no matching record: 100
        /// bill type, 200 billing cycle, 300 address route, 400 account group, 500 subgroup.
        /// </summary>
        public int m_iInvalidBillType = 100;
        public int m_iInvalidBillingCycle = 200;
        public int m_iInvalidAddressRoute = 300;
        public int m_iInvalidAccountGroup = 400;
        public int m_iInvalidSubgroup = 500;
        #endregion Variables


        #region MonikerList

        /// <summary>
        /// Monikers name the components built with NewComponent or, for the two popups, the child
        /// applets opened by CallChildApplet.
        /// </summary>
        private const string m_BILLTYPEPOPUPAPPLETMoniker = "Welririx.Billing.TransactionLookupBillTypePopupApplet";
        private const string m_ROUTEPOPUPAPPLETMoniker = "Welririx.Billing.BillRunRoutePopupApplet";
        private const string m_PENALTY = "Welririx.Billing.Penalty";
        private const string m_ADDRESSROUTEMoniker = "Welririx.MeterManagement.Water.Route";
        private const string m_BILLINGCYCLEMoniker = "Welririx.Billing.Cycle";
        private const string m_ACCOUNTGROUPMoniker = "Welririx.Billing.AccountGroup";
        private const string m_SUBGROUPMoniker = "Welririx.Billing.SubGroup";
        private const string m_BILLTYPESMoniker = "Welririx.Billing.BillTypeCollection";
        private const string m_BILLTYPEMoniker = "Welririx.Billing.BillType";
        #endregion

        #region Constants
        /// <summary>
        /// Section name passed to IPenalty.GetBillingBatchManagerConfigInfo to read the default
        /// commit interval.
        /// </summary>
        private const string m_PENALTYRUNTASKXMLNode = "CreatePenaltyRunInputs";
        /// <summary>
        /// Key under which the condition is saved, read and cleared in applet state.
        /// </summary>
        private const string m_SVPENALTYRUNTASKCONDITION = "PenaltyRunTaskCondition";
        /// <summary>
        /// Undecorated control IDs. GetFormControlValue and the focus and visibility commands pass
        /// them through GetDecoratedName before use.
        /// </summary>
        private const string m_BILLTYPEEditBox = "ebBillType";
        private const string m_GROUPEditBox = "ebGroup";
        private const string m_SUBGROUPEditBox = "ebSubgroup";
        private const string m_CYCLEEditBox = "ebCycle";
        private const string m_COMMITINTERVALEditBox = "ebCommitInterval";
        private const string m_ADDRESSROUTEEditBox = "ebAddressRoute";

      

        #endregion

        #region Constructors & Destructors

		public CreatePenaltyRunTaskManagerApplet()
		{
		}

		#endregion

		#region Properties
		protected override string PageUrl
		{
			get
			{
				return PagePath + "/" + m_PENALTYRUNTASKCONDITIONAscx ; 
			}
		}

		// Handle Penalty schedule mechanism, serialize and deserialize work for it
		public string TaskConfig
		{
			get
			{

				// Serializes whatever state holds, so the getter also refreshes m_PenaltyRunConfig
				// from state. When nothing is stored, the read adds an error, serialization is
				// skipped and an empty string is returned.
				XmlSerializer serializer = new XmlSerializer(typeof(PenaltyTaskCondition));
				StringBuilder sb = new StringBuilder();
				StringWriter  sw = new StringWriter(sb);
			        
				Result			returnResult = Result.Success ;

				returnResult = GetPenaltyRunStateValue(m_SVPENALTYRUNTASKCONDITION, out m_PenaltyRunConfig);
			    if((returnResult.IsSuccess) && (m_PenaltyRunConfig != null))
				{    
					serializer.Serialize(sw, m_PenaltyRunConfig);
				}
				return sb.ToString();
			}
			set
			{
				XmlSerializer serializer = new XmlSerializer(typeof(PenaltyTaskCondition));
				StringReader sr = null;

				// An empty string skips deserialization, so the save below stores whatever
				// m_PenaltyRunConfig already holds, which may be null.
				if(value.Length > 0)
				{
					sr = new StringReader(value);
					// DTD processing is refused and no resolver is set, so the incoming XML cannot
					// bring in a DTD or resolve external resources.
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					m_PenaltyRunConfig = (PenaltyTaskCondition)serializer.Deserialize(XmlReader.Create(sr, settings));
				}
				// Later reads use the stored copy, not the field, because GetPenaltyRunStateValue
				// overwrites the field from state.
				SaveStateValue(m_SVPENALTYRUNTASKCONDITION, m_PenaltyRunConfig);
			}
		}

		/// <summary> Gets the Condition Page Name.
		/// 
		/// </summary>
		public string TaskConfigPageName 
		{
			get	
			{
				return m_PENALTYRUNTASKCONDITIONAscx;
			}
		}

		#endregion

		protected override void CleanUpStateSettings()
		{
			// Base cleanup runs first. The stored condition is then dropped, so a later
			// GetPenaltyRunStateValue call reports it missing.
			base.CleanUpStateSettings();
			ClearStateValue(m_SVPENALTYRUNTASKCONDITION);
		}

		#region Results

		/// <summary>
		/// Codes for Results raised by this applet: 0 for a missing component, state value or grid
		/// state, 1 for a missing control, 2 for a failed load.
		/// </summary>
		private struct AppletResultCodes  
		{
			public const long NULLComponent            =   0;
			public const long NOTFOUNDControl          =   1;
			public const long FAILEDLoad               =   2;
 
		} // AppletResultCodes

		#endregion

		#region ICalendarBasedTaskApplet Members

        //Called when initializing applet with no serialized content, used when edit existing task
        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig)
		{			
            // Forwards with a task key of 1.
            return InitViewEx(p_Key, p_Id, p_sConfig, 1);
		}

        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int taskKey)
        {
            // Forwards with a null fifth argument.
            return InitViewEx(p_Key, p_Id, p_sConfig, taskKey, null);
        }

		//Handles Parameter and Notifications
		protected override Result InitialLoad()
		{			
			Result returnResult = Result.Success;

			// The field is set only after a TaskConfig set or an earlier state read.
			// SetControlValues rereads state itself, so it is the stored copy that reaches the
			// controls.
			if(m_PenaltyRunConfig != null)
			{
				//return it back to .aspx page
				returnResult += SetControlValues();
			}
			return returnResult;
		}

		public override Result OnValidate()
		{
			Result returnResult = Result.Success;

			// When ValidatePageControls returns false, the boxes are not read and Success is
			// returned, leaving the stored condition unchanged.
			if(ValidatePageControls())
			{
				returnResult = GetControlValues();
			}
			return returnResult;
		}

		#endregion

		#region other interfaces
        public Result GetCondition(int scheduleKey, out object condition)
		{
			Result returnResult = Result.Success;

			condition = null;

			// The state read's result is added to the result of GetControlValues. The condition is
			// handed out only when the combined result reports success; otherwise the caller gets
			// null.
			returnResult = GetControlValues();

			returnResult += GetPenaltyRunStateValue(m_SVPENALTYRUNTASKCONDITION, out m_PenaltyRunConfig);

			if(returnResult.IsSuccess)
			{
				condition = m_PenaltyRunConfig;
			}			
			return returnResult;
		}


        #endregion

        #region Form functions

        public Result OnBillTypePopupClose(params object[] p_arrBillType)
        {
            Result returnResult = Result.Success;

            // Something got selected
            if (p_arrBillType != null && p_arrBillType.Length > 0)
            {
                // Get the grid state object
                GridState objGridState = p_arrBillType[0] as GridState;

                // Make sure its valid
                if (objGridState != null)
                {
                    // Check to see if there were any rows selected
                    if (objGridState.SelectedRows.Count > 0)
                    {
                        // Only the first selected row is used. Its BillType column is found by
                        // internal column ID, and its value is written as text into the bill type
                        // box.
                        returnResult = SetControlValueContaining(m_BILLTYPEEditBox, Converter.CastToString(objGridState.SelectedRows[0].Cells.GetByInternalColumnID("BillType").Value));

                        if (returnResult.IsSuccess)
                        {
                            // Force the cursor back to the BillType control
                            returnResult += Page.AddCommand(new CmdSetFocus(GetDecoratedName(m_BILLTYPEEditBox)));
                        }
                    }
                }
                else
                {
                    // Something bad man
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "GridState NOT FOUND in OnBillTypePopupClose.");
                }
            }

            return returnResult;
        }

        /// <summary>
        ///     Executed when the Manual Bill Type Popup is selected.  It will
        ///     collect the page values and then launch the Manual Bill Type Popup.
        /// </summary>
        public Result OnClickBillTypePopup()
        {
            Result returnResult = Result.Success;

            // BillType
            string sBillType = NullDefault.StringDefault;
            // The box's current text becomes the popup's argument. If the box cannot be read, the
            // popup is not opened and the NOTFOUNDControl error is returned.
            returnResult = this.GetFormControlValue(m_BILLTYPEEditBox, ref sBillType);

            // Launch the PopupApplet
            if (returnResult.IsSuccess)
            {
                returnResult += CallChildApplet(m_BILLTYPEPOPUPAPPLETMoniker, new EventDelegate(OnBillTypePopupClose), sBillType);
            }

            return returnResult;
        }

        /// <summary>
        ///     Executed when the Route Popup is selected.  It will
        ///     collect the page values and then launch the Route Popup.
        /// </summary>
        public Result OnClickRoutePopup()
        {
            Result returnResult = Result.Success;

            // Route
            object objRoute = GetControlValueContaining(m_ADDRESSROUTEEditBox);


            // A null value means the route box was not found, and the popup is not opened.
            if (objRoute != null)
            {
                // Load Page Title from Resource File
                string sPageTitle = "";
                // The popup receives the localized title and the current route text, and
                // OnRoutePopupClose is called back with the selection.
                ServerApplication.Strings.LoadStringFromResourceFile(ref sPageTitle, "AddressRoutePopup_PageTitle", "Welririx.Billing");
                // Launch the PopupApplet
                returnResult += CallChildApplet(m_ROUTEPOPUPAPPLETMoniker, new EventDelegate(OnRoutePopupClose), sPageTitle, Converter.CastToString(objRoute));
            }
            else
            {
                returnResult = new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Control ebAddressRoute NOT FOUND in OnClickRoutePopup.");
            }
            return returnResult;
        }

        /// <summary>
        ///     Executed when the Route Popup is closed.
        /// </summary>
        /// <param name="p_arrAddressRoute">The params from the popup applet.</param>
        public Result OnRoutePopupClose(params object[] p_arrAddressRoute)
        {
            Result returnResult = Result.Success;

            // Something got selected
            if (p_arrAddressRoute != null && p_arrAddressRoute.Length > 0)
            {
                // Get the grid state object
                GridState objGridState = p_arrAddressRoute[0] as GridState;

                // Make sure its valid
                if (objGridState != null)
                {
                    // Check to see if there were any rows selected
                    if (objGridState.SelectedRows.Count > 0)
                    {
                        // The raw Route.RouteId cell of the first selected row goes into the route
                        // box. This is the same route ID form that SetControlValues shows.
                        returnResult = SetControlValueContaining(m_ADDRESSROUTEEditBox, objGridState.SelectedRows[0].Cells["Route.RouteId"].Value);

                        if (returnResult.IsSuccess)
                        {
                            // Force the cursor back to the AddressRoute control
                            returnResult += Page.AddCommand(new CmdSetFocus(GetDecoratedName(m_ADDRESSROUTEEditBox)));
                        }
                    }
                }
                else
                {
                    // Something bad man
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "GridState NOT FOUND in OnRoutePopupClose.");
                }
            }
            return returnResult;
        }

        private Result GetBillType(int p_iBillTypeKey, out string p_sBillType)
        {
            Result returnResult = Result.Success;
            string sBillType = NullDefault.StringDefault;

            // Key 1 is the no-selection value set by SetPenaltyTaskConditionInitialValues and
            // ValidateBillType. Keys of 1 or below skip the load and return
            // NullDefault.StringDefault with Success. For a key of 7, the bill type is loaded and
            // its name returned, or the default if no row is found.
            if (p_iBillTypeKey > 1)
            {
                IBillType objBillType = NewComponent(m_BILLTYPEMoniker, CurrentUser) as IBillType;

                if (objBillType != null)
                {
                    objBillType.BillTypeKey = p_iBillTypeKey;
                    returnResult += objBillType.LoadByKey();

                    // No data found still counts as success here. The name then stays at its
                    // default, and SetControlValues leaves the box alone.
                    if (returnResult.IsSuccess)
                    {
                        if (!returnResult.IsNoDataFound)
                        {
                            sBillType = objBillType.BillType;
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "BillType LOAD FAILED in GetBillType.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "BillType is NULL in GetBillType.");
                }
            }

            p_sBillType = sBillType;
            return returnResult;
        }

        private Result GetControlValues()
        {
            Result returnResult = Result.Success;

            // The stored condition is reread first. Without one, nothing is read or saved and the
            // state error is returned.
            returnResult = GetPenaltyRunStateValue(m_SVPENALTYRUNTASKCONDITION, out m_PenaltyRunConfig);

            if (returnResult.IsSuccess && m_PenaltyRunConfig != null)
            {
                // Both locals are reused across steps, so each step stores its value before the
                // next read overwrites it.
                string sControlValue = NullDefault.StringDefault;
                int iControlValue = NullDefault.IntDefault;

                // Steps run in order: bill type, cycle, route, commit interval, group, subgroup,
                // run-by. Each runs only while returnResult still reports success, so the first
                // failed read or validation skips every later step and the save.
                returnResult += GetFormControlValue(m_BILLTYPEEditBox, ref sControlValue);

                if (returnResult.IsSuccess)
                {
                    // The typed bill type text is converted to its key; blank text yields key 1.
                    returnResult += ValidateBillType(sControlValue, ref iControlValue);

                    if (returnResult.IsSuccess)
                    {
                        m_PenaltyRunConfig.BillType = iControlValue;

                        returnResult += GetFormControlValue(m_CYCLEEditBox, ref sControlValue);
                    }
                }

                if (returnResult.IsSuccess)
                {
                    returnResult += ValidateBillingCycle(sControlValue);

                    if (returnResult.IsSuccess)
                    {
                        // Text that is blank after trimming is stored as "****". Other text is
                        // stored untrimmed, so " C1" keeps its leading space.
                        m_PenaltyRunConfig.BillingCycle = sControlValue.Trim().Equals(NullDefault.StringDefault) ? "****" : sControlValue;
                        returnResult += GetFormControlValue(m_ADDRESSROUTEEditBox, ref sControlValue);
                    }
                }

                if (returnResult.IsSuccess)
                {
                    // A route ID is converted to its key. Blank text or an unknown ID leaves key
                    // 1.
                    returnResult += ValidateAddressRoute(sControlValue, ref iControlValue);

                    if (returnResult.IsSuccess)
                    {
                        m_PenaltyRunConfig.MeterReadingRoute = iControlValue;
                        // The commit interval is read as an integer into the same variable that
                        // held the route key, which has already been stored.
                        returnResult += GetFormControlValue(m_COMMITINTERVALEditBox, ref iControlValue);
                    }
                }

                if (returnResult.IsSuccess)
                {
                    m_PenaltyRunConfig.CommitInterval = iControlValue;
                    returnResult += GetFormControlValue(m_GROUPEditBox, ref sControlValue);
                }

                if (returnResult.IsSuccess)
                {
                    returnResult += ValidateAccountGroup(sControlValue);

                    if (returnResult.IsSuccess)
                    {  
                        // Same blank-to-"****" rule as the billing cycle.
                        m_PenaltyRunConfig.Group = sControlValue.Trim().Equals(NullDefault.StringDefault) ? "****" : sControlValue;
                        returnResult += GetFormControlValue(m_SUBGROUPEditBox, ref sControlValue);
                    }
                }

                if (returnResult.IsSuccess)
                {
                    returnResult += ValidateSubGroup(sControlValue);

                    if (returnResult.IsSuccess)
                    {
                        // Same blank-to-"****" rule for the subgroup.
                        m_PenaltyRunConfig.SubGroup = sControlValue.Trim().Equals(NullDefault.StringDefault) ? "****" : sControlValue;
                    }
                }

                if (returnResult.IsSuccess)
                {
                    // RunBy records the current employee ID, or "****" when the ID is blank after
                    // trimming.
                    m_PenaltyRunConfig.RunBy = CurrentUser.Employee.EmployeeID.Trim().Equals(NullDefault.StringDefault) ? "****" : CurrentUser.Employee.EmployeeID;

                    // Reached only when every step above succeeded.
                    SaveStateValue(m_SVPENALTYRUNTASKCONDITION, m_PenaltyRunConfig);
                }
            }
            return returnResult;
        }

        private Result GetPenaltyRunStateValue(string p_sValueType, out PenaltyTaskCondition p_objStateValue)
        {
            Result returnResult = Result.Success;

            PenaltyTaskCondition objStateValue = null;

            // A missing entry gives a null out value and a NULLComponent error. A stored object of
            // another type would make the cast throw.
            object obj = GetStateValue(p_sValueType);
            if (obj != null)
            {
                objStateValue = (PenaltyTaskCondition)obj;
            }
            else
            {
                returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "StateValue NOT FOUND in GetPenaltyRunStateValue.");
            }

            p_objStateValue = objStateValue;
            return returnResult;
        }

        private Result GetFormControlValue(string p_sControlID, ref int p_iControlValue)
        {
            Result returnResult = Result.Success;
            int iControlValue = NullDefault.IntDefault;
            // The control ID is decorated before lookup. A missing control gives
            // NullDefault.IntDefault and a NOTFOUNDControl error naming the undecorated ID.
            object objFormControlValue = GetControlValue(GetDecoratedName(p_sControlID));
            if (objFormControlValue != null)
            {
                iControlValue = Converter.CastToInt(objFormControlValue);
            }
            else
            {
                returnResult += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_sControlID + " NOT FOUND in GetFormControlValue.");
            }
            p_iControlValue = iControlValue;
            return returnResult;
        }

        /// <summary>
        /// Same as the integer overload, but converts with Converter.CastToString and falls back to
        /// NullDefault.StringDefault.
        /// </summary>
        private Result GetFormControlValue(string p_sControlID, ref string p_sControlValue)
        {
            Result returnResult = Result.Success;

            string sControlValue = NullDefault.StringDefault;

            object objFormControlValue = GetControlValue(GetDecoratedName(p_sControlID));

            if (objFormControlValue != null)
            {
                sControlValue = Converter.CastToString(objFormControlValue);
            }
            else
            {
                returnResult += new Result(this, AppletResultCodes.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_sControlID + " NOT FOUND in GetFormControlValue.");
            }

            p_sControlValue = sControlValue;
            return returnResult;
        }

        private Result GetRouteId(int p_iRouteKey, out string p_sRouteId)
        {
            Result returnResult = Result.Success;
            string sRouteId = NullDefault.StringDefault;

            // Same key-1 rule as GetBillType: only keys above 1 are loaded; otherwise the route ID
            // stays at its default.
            if (p_iRouteKey > 1)
            {
                IRoute objAddressRoute = NewComponent(m_ADDRESSROUTEMoniker, CurrentUser) as IRoute;

                if (objAddressRoute != null)
                {
                    objAddressRoute.RouteKey = p_iRouteKey;
                    returnResult += objAddressRoute.LoadByKey();

                    if (returnResult.IsSuccess)
                    {
                        if (!returnResult.IsNoDataFound)
                        {
                            sRouteId = objAddressRoute.RouteId;
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "AddressRoute LOAD FAILED in GetRouteId.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "AddressRoute is NULL in GetRouteId.");
                }
            }

            p_sRouteId = sRouteId;
            return returnResult;
        }

        private Result SetControlValues()
        {
            Result returnResult = Result.Success;

            // Does the reverse of GetControlValues: stored keys become display names, and
            // placeholders are not written to the boxes.
            returnResult = GetPenaltyRunStateValue(m_SVPENALTYRUNTASKCONDITION, out m_PenaltyRunConfig);

            if (returnResult.IsSuccess && m_PenaltyRunConfig != null)
            {
                if (returnResult.IsSuccess)
                {
                    string sBillType;
                    returnResult += GetBillType(m_PenaltyRunConfig.BillType, out sBillType);

                    // A blank name, from key 1 or a missing row, leaves the bill type box
                    // untouched.
                    if (returnResult.IsSuccess && !sBillType.Trim().Equals(NullDefault.StringDefault))
                    {
                        returnResult += SetControlValue(m_BILLTYPEEditBox, sBillType);
                    }
                }

                // Cycle, group and subgroup are written only when they hold neither "****" nor the
                // default string, so a blank entry is not written back.
                if (returnResult.IsSuccess && !m_PenaltyRunConfig.BillingCycle.Trim().Equals("****") && !m_PenaltyRunConfig.BillingCycle.Trim().Equals(NullDefault.StringDefault))
                {
                    returnResult += SetControlValue(m_CYCLEEditBox, m_PenaltyRunConfig.BillingCycle);
                }

                // Without the Utility Billing license, the route is not loaded and the route box
                // is hidden by a client command. This branch has no success check, so it runs even
                // after an earlier step failed.
                if (CurrentUser.HasLicense("Utility Billing"))
                {
                    string sRouteId;
                    returnResult += GetRouteId(m_PenaltyRunConfig.MeterReadingRoute, out sRouteId);

                    if (returnResult.IsSuccess && !sRouteId.Trim().Equals(NullDefault.StringDefault))
                    {
                        returnResult += SetControlValue(m_ADDRESSROUTEEditBox, sRouteId);
                    }
                } else
                {
                    returnResult += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_ADDRESSROUTEEditBox), "Visible", false));
                }


                if (returnResult.IsSuccess)
                {
                    // The commit interval is written whenever the earlier steps succeeded, even
                    // when it holds NullDefault.IntDefault.
                    returnResult += SetControlValue(m_COMMITINTERVALEditBox, m_PenaltyRunConfig.CommitInterval);
                }

                if (returnResult.IsSuccess && !m_PenaltyRunConfig.Group.Trim().Equals("****") && !m_PenaltyRunConfig.Group.Trim().Equals(NullDefault.StringDefault))
                {
                    returnResult += SetControlValue(m_GROUPEditBox, m_PenaltyRunConfig.Group);
                }

                if (returnResult.IsSuccess && !m_PenaltyRunConfig.SubGroup.Trim().Equals("****") && !m_PenaltyRunConfig.SubGroup.Trim().Equals(NullDefault.StringDefault))
                {
                    returnResult += SetControlValue(m_SUBGROUPEditBox, m_PenaltyRunConfig.SubGroup);
                }
            }

            return returnResult;
        }

        private Result SetPenaltyRunTaskServerDetail()
        {
            Result returnResult = Result.Success;
            // Requires m_PenaltyRunConfig to be set, because the commit interval is written into
            // it without a null check. SetPenaltyTaskConditionInitialValues checks for null before
            // calling.
            IPenalty objPenalty = NewComponent(m_PENALTY, CurrentUser) as IPenalty;

            if (objPenalty != null)
            {
                Hashtable objHashTable = new Hashtable();
                // Reads the CreatePenaltyRunInputs settings into a table. An empty table leaves
                // the commit interval unchanged and adds no error. A non-empty table without
                // CommitNumber adds a NULLComponent error.
                returnResult += objPenalty.GetBillingBatchManagerConfigInfo(m_PENALTYRUNTASKXMLNode, ref objHashTable);

                if (objHashTable.Count > 0)
                {
                    object objCommitInterval = objHashTable["CommitNumber"];

                    if (objCommitInterval != null)
                    {
                        m_PenaltyRunConfig.CommitInterval = Converter.CastToInt(objCommitInterval);
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "PenaltyInterval is NULL in GetPenaltyRunTaskServerDetail.");
                    }
                }
            }
            else
            {
                returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Penalty is NULL in GetPenaltyRunTaskServerDetail.");
            }
            return returnResult;
        }

        private Result SetPenaltyTaskConditionInitialValues()
        {
            Result returnResult = Result.Success;

            // Resets a non-null condition to defaults. The no-selection key 1 is used for penalty,
            // bill type and route, status is "active", and the text fields take the default
            // string.
            if (m_PenaltyRunConfig != null)
            {
                m_PenaltyRunConfig.CommitInterval = NullDefault.IntDefault;
                m_PenaltyRunConfig.Status = "active";
                m_PenaltyRunConfig.RunBy = NullDefault.StringDefault;
                m_PenaltyRunConfig.LineItemsProcessed = NullDefault.DoubleDefault;
                m_PenaltyRunConfig.PenaltyKey = 1;
                m_PenaltyRunConfig.BillType = 1;
                m_PenaltyRunConfig.MeterReadingRoute = 1;
                m_PenaltyRunConfig.Group = NullDefault.StringDefault;
                m_PenaltyRunConfig.SubGroup = NullDefault.StringDefault;
                m_PenaltyRunConfig.BillingCycle = NullDefault.StringDefault;

                // The server settings then replace the default commit interval. This result
                // replaces Success, and the state is saved even if the lookup failed.
                returnResult = SetPenaltyRunTaskServerDetail();
               
                SaveStateValue(m_SVPENALTYRUNTASKCONDITION, m_PenaltyRunConfig);
            }
            else
            {
                returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "PenaltyRunConfig is NULL in SetPenaltyTaskConditionInitialValues.");
            }
            return returnResult;
        }

        private Result ShowErrorMessage(int p_iErrorCode, string p_sMessageId)
        {
            Result returnResult = Result.Success;

            if (ServerApplication.Strings != null)
            {
                // The message ID doubles as the output buffer, so when ServerApplication.Strings
                // is null the raw ID becomes the message. If loading fails, that failure is
                // returned instead of the error. For example, code 300 with InvalidAddressRoute
                // gives an ApplicationError Result carrying 300 and the loaded text.
                returnResult = ServerApplication.Strings.LoadLocalString(ref p_sMessageId, this, p_sMessageId);
            }

            if (returnResult.IsSuccess)
            {
                returnResult = new Result(p_iErrorCode, ResultSeverity.ApplicationError, p_sMessageId);
            }

            return returnResult;
        }

        private Result ValidateAccountGroup(string p_sControlValue)
        {
            Result returnResult = Result.Success;

            // Blank input means no filter and passes without a lookup. Otherwise the code is
            // loaded. No data found becomes code 400 through ShowErrorMessage, and a failed load
            // adds a FAILEDLoad error.
            if (p_sControlValue.Trim() != NullDefault.StringDefault)
            {
                IAccountGroup objAccountGroup = NewComponent(m_ACCOUNTGROUPMoniker, CurrentUser) as IAccountGroup;

                if (objAccountGroup != null)
                {
                    objAccountGroup.Code = p_sControlValue;
                    returnResult = objAccountGroup.LoadByKey();

                    if (returnResult.IsSuccess)
                    {
                        if (returnResult.IsNoDataFound)
                        {
                            returnResult += this.ShowErrorMessage(m_iInvalidAccountGroup, "InvalidAccountGroup");
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "AccountGroup LOAD FAILED in ValidateAccountGroup.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "AccountGroup is NULL in ValidateAccountGroup.");
                }
            }

            return returnResult;
        }

        private Result ValidateAddressRoute(string p_sControlValue, ref int p_iAddressRouteKey)
        {
            Result returnResult = Result.Success;
            // Key 1 is returned for blank input, a missing route or any failure. Only a LoadByID
            // that succeeds with data supplies the real RouteKey.
            int iAddressRouteKey = 1;

            if (p_sControlValue.Trim() != NullDefault.StringDefault)
            {
                IRoute objAddressRoute = NewComponent(m_ADDRESSROUTEMoniker, CurrentUser) as IRoute;

                if (objAddressRoute != null)
                {
                    objAddressRoute.RouteId = p_sControlValue;
                    // Routes are looked up by their ID text, not by key; no data found raises code
                    // 300.
                    returnResult = objAddressRoute.LoadByID();

                    if (returnResult.IsSuccess)
                    {
                        if (returnResult.IsNoDataFound)
                        {
                            returnResult += this.ShowErrorMessage(m_iInvalidAddressRoute, "InvalidAddressRoute");
                        }
                        else
                        {
                            iAddressRouteKey = objAddressRoute.RouteKey;
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "AddressRoute LOAD FAILED in ValidateAddressRoute.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "AddressRoute is NULL in ValidateAddressRoute.");
                }
            }

            p_iAddressRouteKey = iAddressRouteKey;
            return returnResult;
        }

        private Result ValidateBillingCycle(string p_sControlValue)
        {
            Result returnResult = Result.Success;

            // Same pattern as ValidateAccountGroup, with code 200 for an unknown cycle.
            if (p_sControlValue.Trim() != NullDefault.StringDefault)
            {
                ICycle objCycle = NewComponent(m_BILLINGCYCLEMoniker, CurrentUser) as ICycle;

                if (objCycle != null)
                {
                    objCycle.Code = p_sControlValue;
                    returnResult = objCycle.LoadByKey();

                    if (returnResult.IsSuccess)
                    {
                        if (returnResult.IsNoDataFound)
                        {
                            returnResult += this.ShowErrorMessage(m_iInvalidBillingCycle, "InvalidBillingCyle");
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "BillingCyle LOAD FAILED in ValidateBillingCycle.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "BillingCycle is NULL in ValidateBillingCycle.");
                }
            }
            return returnResult;
        }

        private Result ValidateBillType(string p_sControlValue, ref int p_iBillTypeKey)
        {
            Result returnResult = Result.Success;
            // Key 1 stays for blank input and for every failure path below.
            int iBillTypeKey = 1;

            if (p_sControlValue.Trim() != NullDefault.StringDefault)
            {
                IBillTypeCollection objBillTypeCollection = NewComponent(m_BILLTYPESMoniker, CurrentUser) as IBillTypeCollection;

                if (objBillTypeCollection != null)
                {
                    // Bill types are loaded for the text with status ACTIVE. When the load returns
                    // data, the first item in the collection supplies the key; no data raises code
                    // 100.
                    returnResult = objBillTypeCollection.LoadBillTypes(p_sControlValue, "ACTIVE");

                    if (returnResult.IsSuccess)
                    {
                        if (returnResult.IsNoDataFound)
                        {
                            returnResult += this.ShowErrorMessage(m_iInvalidBillType, "InvalidBillType");
                        }
                        else
                        {
                            IBillType objBillType = (IBillType)objBillTypeCollection[0];

                            if (objBillType != null)
                            {
                                iBillTypeKey = objBillType.BillTypeKey;
                            }
                            else
                            {
                                returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "BillType is NULL in ValidateBillType.");
                            }
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "BillTypes LOAD FAILED in ValidateBillType.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "BillTypes is NULL in ValidateBillType.");
                }
            }
            p_iBillTypeKey = iBillTypeKey;
            return returnResult;
        }

        private Result ValidateSubGroup(string p_sControlValue)
        {
            Result returnResult = Result.Success;

            // Same pattern as ValidateAccountGroup, with code 500 for an unknown subgroup.
            if (p_sControlValue.Trim() != NullDefault.StringDefault)
            {
                ISubGroup objSubGroup = NewComponent(m_SUBGROUPMoniker, CurrentUser) as ISubGroup;

                if (objSubGroup != null)
                {
                    objSubGroup.Code = p_sControlValue;
                    returnResult = objSubGroup.LoadByKey();

                    if (returnResult.IsSuccess)
                    {
                        if (returnResult.IsNoDataFound)
                        {
                            returnResult += this.ShowErrorMessage(m_iInvalidSubgroup, "InvalidSubgroup");
                        }
                    }
                    else
                    {
                        returnResult += new Result(this, AppletResultCodes.FAILEDLoad, ResultSeverity.Error, "Subgroup LOAD FAILED in ValidateSubgroup.");
                    }
                }
                else
                {
                    returnResult += new Result(this, AppletResultCodes.NULLComponent, ResultSeverity.Error, "Subgroup is NULL in ValidateSubgroup.");
                }
            }
            return returnResult;
        }
        #endregion

    } // CreatePenaltyRunTaskManagerApplet
}
