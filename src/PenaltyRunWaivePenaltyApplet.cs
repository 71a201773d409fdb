/*
 * Drives a modal popup that waives penalties for a bill, for a single line item or for a set of
 * line items. An InitView overload records the target and its mode in state, and the two-argument
 * InitView then stores the run type and date and opens the window. On the popup's first load,
 * InitialLoad fills the penalty component from that state, and GetSetItemKey loads the target to
 * prefill the adjustment's default code, log type and account. Clicking waive runs
 * GenerateWaivePenalty inside a named transaction. That either commits and closes, or rolls back
 * and hands the adjustment to an approval applet whose close callback saves the penalty and links
 * the adjustment. The penalty and adjustment components are created in SetDefaultValues and kept
 * in CompList under fixed IDs, where the handlers look them up.
 */
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Bindings.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.AccessControl;
using Welririx.Security.DataPrivileges;
using Welririx.Billing;
using Welririx.BillingCommon;
using Welririx.Security;

namespace Welririx.Billing
{
	/// <summary>
	/// Child applet whose state values (key, mode, run type and run date) must be saved by an
	/// InitView overload before the page loads. LoadPenaltyObject and GetSetItemKey read and cast
	/// them directly.
	/// </summary>
	public class PenaltyRunWaivePenaltyApplet : Welririx.UI.Web.ChildVisualApplet
	{
		//
		// Component IDs
		//
		private const string _PENALTY = "Penalty";
		/// <summary>
		/// Monikers passed to NewComponent or CallChildApplet to create a component or open a
		/// popup; the short IDs beside them are the keys used in CompList.
		/// </summary>
		private const string _PENALTY_Moniker = "Welririx.Billing.Penalty";
		private const string _WaivePenaltyCode_POPUPApplet = "Welririx.Billing.WaivePenaltyCodePopupApplet";
		private const string _ADJUSTMENT = "Adjustment";
		private const string _ADJUSTMENT_Moniker = "Welririx.Billing.Adjustment";
		private const string _BILLING_ProductFamily = "Billing";

		//
		// Page
		//
		private const string _WaivePenaltyPopupPage = "PenaltyRunWaivePenalty.aspx";

		/// <summary>
		/// InitView opens the modal window at this URL, which is the base applet's page path with
		/// the popup page name appended.
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return base.PagePath + "/" + _WaivePenaltyPopupPage;
			}
		}

		//
		// Control Ids
		//
		private const string _NAVBAR_ControlId = "nbWaiveRun";
		private const string _WAIVEBUTTON_ControlId = "btnWaivePenalty";

		//
		// Internal Constants
		//
		private const int _ONE = 1;

		//
		// State values
		//
		private const string _SVKEY = "SelectedKey";
		/// <summary>
		/// The mode stored under this key decides how the SelectedKey value is cast: IBill for
		/// Bill, ILineItem for LineItem, and an ArrayList of raw keys for LineItems.
		/// </summary>
		private const string _SVWaiveMode = "Mode";
		private const string _SVRUNTYPE = "Type";
		private const string _SVRUNDATE = "Date";

		/// <summary>
		/// Names what is being waived; GetSetItemKey and SetSpecificsForPenaltyRun both switch on
		/// this value.
		/// </summary>
		public enum WaiveMode
		{
			Bill = 3,
			LineItem = 4,
			LineItems = 5
		}

		public PenaltyRunWaivePenaltyApplet()
		{
		}

		/// <summary>
		/// Creates the penalty and adjustment components for the current user and registers them
		/// under their IDs. If one comes back null, a cancelling error is added but the other is
		/// still created. The PenaltyKey state value is reset whether or not creation worked.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result res = Result.Success;
			res += base.SetDefaultValues();
			if (res.IsSuccess)
			{
				IPenalty _penalty = NewComponent(_PENALTY_Moniker, base.CurrentUser) as IPenalty;
				if (_penalty != null)
				{
					base.CompList.Add(_penalty, _PENALTY);
				}
				else
				{
					res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty Run component is null in SetDefaultValues");
				}
				IAdjustment _adjustment = NewComponent(_ADJUSTMENT_Moniker, base.CurrentUser) as IAdjustment;
				if (_adjustment != null)
				{
					base.CompList.Add(_adjustment, _ADJUSTMENT);
				}
				else
				{
					res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Adjustment component is null in SetDefaultValues");
				}
			}
			SaveStateValue("PenaltyKey", null);
			return res;
		}

		/// <summary>
		/// Clears each state value this applet saves, including the PenaltyKey value set in
		/// SetDefaultValues, before the base cleanup runs.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			ClearStateValue(_SVKEY);
			ClearStateValue(_SVWaiveMode);
			ClearStateValue(_SVRUNTYPE);
			ClearStateValue(_SVRUNDATE);
			ClearStateValue("PenaltyKey");

			base.CleanUpStateSettings();
		}

		public Result InitView(ArrayList p_lineItems, PenaltyRunType p_penaltyRunType, DateTime p_runDate)
		{
			Result res = Result.Success;
			// One key is stored as its line item in LineItem mode, more than one as the whole list
			// of keys in LineItems mode; an empty list fails and no window opens.
			if (p_lineItems.Count == _ONE)
			{
				// Wrapping the single key in a LineItem lets GetSetItemKey cast it the same way as
				// in the ILineItem overload; for example, a list holding 42 is stored as a
				// LineItem with key 42.
				SaveStateValue(_SVKEY, new LineItem { LineItemKey = Converter.CastToLong(p_lineItems[0]) });
				SaveStateValue(_SVWaiveMode, WaiveMode.LineItem);
			}
			else if (p_lineItems.Count > _ONE)
			{
				SaveStateValue(_SVKEY, p_lineItems);
				SaveStateValue(_SVWaiveMode, WaiveMode.LineItems);
			}
			else
			{
				res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.ErrorMustCancelOperation, "No line item was selected");
			}
			if (res.IsSuccess)
			{
				// The window is opened only after the key and mode are saved, because the popup's
				// first load reads both of them.
				res += InitView(p_penaltyRunType, p_runDate);
			}
			return res;
		}

		public Result InitView(ILineItem p_lineItem, PenaltyRunType p_penaltyRunType, DateTime p_runDate)
		{
			Result res = Result.Success;
			if (p_lineItem != null)
			{
				SaveStateValue(_SVKEY, p_lineItem);
				SaveStateValue(_SVWaiveMode, WaiveMode.LineItem);
			}
			else
			{
				res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.ErrorMustCancelOperation, "No line item was selected");
			}
			if (res.IsSuccess)
			{
				res += InitView(p_penaltyRunType, p_runDate);
			}
			return res;
		}

		public Result InitView(IBill p_bill, PenaltyRunType p_runType, DateTime p_runDate)
		{
			Result res = Result.Success;
			if (p_bill != null)
			{
				//Initialize the values
				SaveStateValue(_SVKEY, p_bill);
				SaveStateValue(_SVWaiveMode, WaiveMode.Bill);
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Bill object is NULL One Off Penalty Run.");
			}

			if (res.IsSuccess)
			{
				res += InitView(p_runType, p_runDate);
			}
			return res;
		}

		/// <summary>
		/// Saves the run type and date for LoadPenaltyObject, then opens the popup with a title
		/// chosen by run type. Any type other than Project or Waive, OneOff included, gets the
		/// one-off title.
		/// </summary>
		public Result InitView(PenaltyRunType p_runType, DateTime p_runDate)
		{
			Result res = Result.Success;
			SaveStateValue(_SVRUNTYPE, p_runType);
			SaveStateValue(_SVRUNDATE, p_runDate);

			if (res.IsSuccess)
			{
				String pageTitle = NullDefault.StringDefault;
				switch (p_runType)
				{
					case PenaltyRunType.Project:
						pageTitle = "Projected Penalty Run";
						break;
					case PenaltyRunType.Waive:
						pageTitle = "Waive Penalty Run";
						break;
					case PenaltyRunType.OneOff:
					default:
						pageTitle = "One-Off Penalty Run";
						break;
				}

				res += OpenModalWindow(PageUrl, 650, 420, pageTitle);
			}
			return res;
		}

		#region -- Initial Events --
		/// <summary>
		/// Fills the penalty from state only when SetDefaultValues registered the component;
		/// without it, the result is whatever the base load returned.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			res += base.InitialLoad();

			if (res.IsSuccess)
			{
				IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
				if (_penalty != null)
				{
					res += LoadPenaltyObject();
				}
			}
			return res;
		}

		/// <summary>
		/// Closes the popup and passes the penalty's run type back to the caller. When there is no
		/// penalty component, it returns success without closing.
		/// </summary>
		public Result OnClose()
		{
			Result res = Result.Success;

			IPenalty _penaltyRun = base.CompList.GetByID(_PENALTY) as IPenalty;
			if (_penaltyRun != null)
			{
				res += CloseModalView(true, _penaltyRun.RunType);
			}

			return res;
		}
		#endregion

		#region -- Apply Changes --
		/// <summary>
		/// Waiving goes ahead only when the penalty component exists and the page controls
		/// validate; otherwise success is returned and nothing is done.
		/// </summary>
		public Result OnClickWaivePenalty()
		{
			Result res = Result.Success;
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
			if (_penalty != null && ValidatePageControls())
			{
				// The run date saved by InitView is overwritten here with the moment of the click.
				_penalty.RunDate = DateTime.Now;
			    res += GenerateWaivePenalty();
			}
			return res;
		}
		#endregion

		#region -- Waive Penalty Code --
		/// <summary>
		/// Opens the waive code popup keyed by the value of the control whose ID contains
		/// ebAdjustmentType; OnAdjustmentCodePopupClosed receives the selection.
		/// </summary>
		public Result OnAdjustmentCodePopup()
		{
			//Get the parameter
			Result res = Result.Success;
			Object penaltyCodeSetupKey = GetControlValueContaining("ebAdjustmentType");

			if (penaltyCodeSetupKey != null)
			{
				//Invoke the penalty code popup
				res += CallChildApplet(_WaivePenaltyCode_POPUPApplet, new EventDelegate(OnAdjustmentCodePopupClosed), penaltyCodeSetupKey);
			}
			else
			{
				res += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("OnPenaltyCodePopupUnabletoReadPenaltyCode", this));
			}
			return res;
		}

		/// <summary>
		/// Copies the code and setup key of the first selected grid row into the adjustment's type
		/// setup. A null or empty return, or a grid with no selected row, leaves the adjustment
		/// unchanged.
		/// </summary>
		public Result OnAdjustmentCodePopupClosed(params object[] p_Return)
		{
			Result res = Result.Success;
			if (p_Return != null && p_Return.Length > 0)
			{
				GridState _gridState = p_Return[0] as GridState;
				if (_gridState != null && _gridState.SelectedRows.Count > 0)
				{
					GridState.GridRow _gridRow = _gridState.SelectedRows[0];
					object _adjustmentCode = _gridRow.Cells["LineItemSetup.Code"].Value;
					object _adjustmentCodeKey = _gridRow.Cells["LineItemSetup.LineItemSetupKey"].Value;

					IAdjustment _adjustment = base.CompList.GetByID(_ADJUSTMENT) as IAdjustment;
					if (_adjustment != null)
					{
						_adjustment.AdjustmentTypeSetup.Code = Converter.CastToString(_adjustmentCode);
					    _adjustment.AdjustmentTypeSetup.LineItemSetupKey = Converter.CastToInt(_adjustmentCodeKey);
					}
					else
					{
						res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, ServerApplication.Strings.LoadLocalString("OnPenaltyCodePopupClosedNullComponent", this));
					}
				}
			}
			return res;
		}

		/// <summary>
		/// When the code equals the default string, the setup key is reset to _ONE, which drops any
		/// key picked earlier through OnAdjustmentCodePopupClosed.
		/// </summary>
		public Result OnChangeAdjustmentCode()
		{
			Result res = Result.Success;
			IAdjustment _adjustment = base.CompList.GetByID(_ADJUSTMENT) as IAdjustment;
			if (_adjustment != null)
			{
				if (_adjustment.AdjustmentTypeSetup.Code.Equals(NullDefault.StringDefault))
				{
					_adjustment.AdjustmentTypeSetup.LineItemSetupKey = _ONE;
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Null BillType component in CompList in OnChangeWaivePenaltyCode().");
			}
			return res;
		}		
		#endregion
		
		#region -- Helpers -- 
		/// <summary>
		/// Stamps the penalty with the current employee and time and with the run date and type
		/// from state, then prefills the adjustment through GetSetItemKey.
		/// </summary>
		private Result LoadPenaltyObject()
		{
			Result res = Result.Success;
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;

			if (_penalty != null)
			{
				object _runType = GetStateValue(_SVRUNTYPE);
				object _runDate = GetStateValue(_SVRUNDATE);

				if (res.IsSuccess)
				{
					
					_penalty.CommitNumber = 200;
					_penalty.InitiatedBy.EmployeeID = base.CurrentUser.Employee.EmployeeID;
					_penalty.InitiatedDateTime = DateTime.Now;
					_penalty.RunAverage = 0;
					// Unboxing requires that InitView saved a DateTime under this key before the
					// page loaded.
					_penalty.RunDate = (DateTime)_runDate;
					// The run type is read back by parsing its string form, so a value stored
					// either as the enum or as its name both resolve.
					_penalty.RunType = (PenaltyRunType)Enum.Parse(typeof(PenaltyRunType), _runType.ToString());
					res += GetSetItemKey();
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in LoadPenaltyObject()");
			}
			return res;
		}

		/// <summary>
		/// Loads the waive target named in state and copies three values into the adjustment: its
		/// bill type's default waive code, its waive log code and the bill's account key. In Bill
		/// and LineItem mode, the stored object's key is first copied to the penalty and the object
		/// itself is loaded. In LineItems mode, only the first key's line item is loaded, so the
		/// defaults come from that item's bill. A failed load breaks out of the switch before the
		/// adjustment is touched.
		/// </summary>
		private Result GetSetItemKey()
		{
			Result res = Result.Success;
			long _initKey = NullDefault.IntDefault;
			
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
			IAdjustment _adjustment = base.CompList.GetByID(_ADJUSTMENT) as IAdjustment;
			if (_penalty != null)
			{
				#region Bill
				object _waivePenaltyMode = GetStateValue(_SVWaiveMode);
				object _penaltyItemKey = GetStateValue(_SVKEY);

				switch ((WaiveMode)_waivePenaltyMode)
				{
					case WaiveMode.Bill:
						
						_initKey = ((IBill)_penaltyItemKey).BillKey;
						_penalty.Bill.BillKey = (int)_initKey;

						IBill _bill = (IBill)_penaltyItemKey;
						res += _bill.LoadByKey();
						
						if (!res.IsSuccess)
							break;
							
						_adjustment.AdjustmentTypeSetup = _bill.BillType.WaivePenaltyDefaultCode;
						_adjustment.Reason.LogType.Code = _bill.BillType.WaivePenaltyLog.Code;
						_adjustment.Account.AccountKey = _bill.Account.AccountKey;

						break;
					#endregion
					#region LineItem
					case WaiveMode.LineItem:
						
						_initKey = ((ILineItem)_penaltyItemKey).LineItemKey;
						_penalty.LineItem.LineItemKey = _initKey;
						
						ILineItem _lnItem = (ILineItem)_penaltyItemKey;
						res += _lnItem.LoadByKey();
						
						if (!res.IsSuccess)
							break;

						_adjustment.AdjustmentTypeSetup = _lnItem.Bill.BillType.WaivePenaltyDefaultCode;
						_adjustment.Reason.LogType.Code = _lnItem.Bill.BillType.WaivePenaltyLog.Code;
						_adjustment.Account.AccountKey = _lnItem.Bill.Account.AccountKey;
						break;
					#endregion
					#region LineItems
					case WaiveMode.LineItems:
						ArrayList _lnItems = (ArrayList)_penaltyItemKey;

						// An empty key list leaves the adjustment without defaults and still
						// returns success.
						if (_lnItems.Count <= 0)
							break;

						ILineItem _lineItem = ServerApplication.NewComponent("Welririx.Billing.LineItem", base.CurrentUser.UserInfo) as ILineItem;
						_lineItem.LineItemKey = Converter.CastToLong(_lnItems[0]);
						
						res += _lineItem.LoadByKey();
						if (!res.IsSuccess)
							break;

						_adjustment.AdjustmentTypeSetup = _lineItem.Bill.BillType.WaivePenaltyDefaultCode;
						_adjustment.Reason.LogType.Code = _lineItem.Bill.BillType.WaivePenaltyLog.Code;
						_adjustment.Account.AccountKey = _lineItem.Bill.Account.AccountKey;
					break;
					#endregion
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in GetSetItemKey()");
			}
			return res;
		}

		/// <summary>
		/// Runs the run-specific setup and the waive processing in one named transaction. If
		/// processing reports that the adjustment must be submitted, the transaction is rolled back
		/// and the adjustment goes to the approval applet. Otherwise it commits, shows the success
		/// message and closes the popup. Any failure before that point rolls the transaction back.
		/// </summary>
		private Result GenerateWaivePenalty()
		{
			Result res = Result.Success;
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
			if (_penalty != null)
			{
				_penalty.PenaltyKey = _ONE;
				bool _toSubmit = NullDefault.BoolDefault;

				string transName = "ProcessWaivePenalty";
				res += _penalty.BeginTransaction(transName);
				if (res.IsSuccess)
				{
					res += SetSpecificsForPenaltyRun();

					if (res.IsSuccess)
					{
						res += InitiateWaivePenalty(_penalty, out _toSubmit);						
					}
				}

				if (res.IsSuccess)
				{
					if (_toSubmit)
					{
						// After this rollback, nothing from this run remains saved until
						// OnAdjustmentApprovalPopupClose calls SavePenaltyAdjustment to add the
						// penalty.
						res += _penalty.RollBackTransaction(transName);
						if (res.IsSuccess)
						{
							res += SubmitForApproval();
						}
					}
					else
					{
						res += _penalty.CommitTransaction(transName);
						//Display success message box
						if (res.IsSuccess)
						{
							res += DisplaySuccessMessage();
						}
						if (res.IsSuccess)
						{
							res += CloseModalView(true, _penalty.RunType);
						}
					}
				}
				else
				{
					res += _penalty.RollBackTransaction(transName);
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in GenerateWaivePenalty()");
			}
			return res;
		}

		/// <summary>
		/// Stamps the adjustment with the current time and employee, then lets the penalty process
		/// the waive with it, which reports through toSubmit whether approval is needed. A
		/// CANTWAIVE failure is shown to the user in an error message box; any other failure adds a
		/// cancelling error. Either way the result has failed, so GenerateWaivePenalty rolls back.
		/// </summary>
		private Result InitiateWaivePenalty(IPenalty penalty, out bool toSubmit)
		{
			Result res = Result.Success;
			toSubmit = NullDefault.BoolDefault;
			IAdjustment _adjustment = base.CompList.GetByID(_ADJUSTMENT) as IAdjustment;
			if (_adjustment != null)
			{
				_adjustment.AdjustmentDateTime = DateTime.Now;
				_adjustment.AdjustedBy = base.CurrentUser.UserInfo.Employee;
				_adjustment.AddedDateTime = DateTime.Now;
				if (res.IsSuccess)
				{
					res += penalty.ProcessWaivePenalty(_adjustment, false, out toSubmit);
					if (res.HasFailed)
					{
						if (res.Code == IsWaiveLineItems.CANTWAIVE)
							res += OpenMessageBox("Bill cannot be waived because there is no amount to waive.", CmdShowMessageBox.MessageBoxType.Error);
						else
							res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.ErrorMustCancelOperation, "Unable to generate penalties in GenerateWaivePenalty().");
					}
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Adjustment component is null in GenerateWaivePenalty()");
			}
			return res;
		}

		/// <summary>
		/// Passes the adjustment itself to the approval applet; OnAdjustmentApprovalPopupClose runs
		/// when that applet closes.
		/// </summary>
		private Result SubmitForApproval()
		{
			Result res = Result.Success;
			IAdjustment _adjustment = base.CompList.GetByID(_ADJUSTMENT) as IAdjustment;
			if (_adjustment != null)
			{
				res += base.CallChildApplet("Welririx.Billing.AdjustAccountAdjustmentApprovalApplet", new EventDelegate(OnAdjustmentApprovalPopupClose), _adjustment);
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Adjustment component is null in SubmitForApproval()");
			}
			return res;
		}

		/// <summary>
		/// For a bill or a single line item, asks the penalty for its latest run by type unless
		/// IsWaiveAll is set. For several line items, it adds one penalty line record per stored
		/// key, linked to the penalty's key, after looking up that item's last penalty key.
		/// </summary>
		private Result SetSpecificsForPenaltyRun()
		{
			Result res = Result.Success;
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
			if (_penalty != null)
			{
				#region Collect Values
				object waiveEntityType = GetStateValue(_SVWaiveMode);
				object lineItemKeys = GetStateValue(_SVKEY);
				#endregion

				switch ((WaiveMode)waiveEntityType)
				{
					#region Bill
					case WaiveMode.Bill:
						if (!_penalty.IsWaiveAll)
						{
							res += _penalty.GetLatestRunByType(Converter.CastToInt(GetStateValue(_SVWaiveMode)));
						}
						break;
					#endregion
					#region LineItem
					case WaiveMode.LineItem:
						if (!_penalty.IsWaiveAll)
						{
							res += _penalty.GetLatestRunByType(Converter.CastToInt(GetStateValue( _SVWaiveMode)));
						}
						break;
					#endregion
					#region LineItems
					case WaiveMode.LineItems:
						for (int i = 0; i < ((ArrayList)lineItemKeys).Count; i++)
						{
							IPenaltyLineItems _penaltyLine = ServerApplication.NewComponent<IPenaltyLineItems>(base.CurrentUser.UserInfo);
							_penaltyLine.PenaltyRun.PenaltyKey = _penalty.PenaltyKey;
							_penaltyLine.LineItem.LineItemKey = Converter.CastToLong(((ArrayList)lineItemKeys)[i]);
							res += _penaltyLine.AddLastPenaltyKeyByLineItem();
							// Add runs only while the accumulated result is still a success. A
							// failure here fails the result returned to GenerateWaivePenalty,
							// which then rolls back the transaction.
							if (res.IsSuccess)
							{
								res += _penaltyLine.Add();
							}
						}
					break;
					#endregion
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in SetSpecificsForPenaltyRun()");
			}
			return res;
		}

		private Result WaiveSelectedLineItems(int penaltyKey)
		{
			Result res = Result.Success;

			object lineItemKeys = GetStateValue(_SVKEY);
			for (int i = 0; i < ((ArrayList)lineItemKeys).Count; i++)
			{
				IPenaltyLineItems _penaltyLine = (IPenaltyLineItems)ServerApplication.NewComponent("Welririx.Billing.PenaltyLineItems", base.CurrentUser.UserInfo);
				_penaltyLine.PenaltyRun.PenaltyKey = penaltyKey;
				_penaltyLine.LineItem.LineItemKey = Converter.CastToLong(((ArrayList)lineItemKeys)[i]);
				res += _penaltyLine.AddLastPenaltyKeyByLineItem();
				if (res.IsSuccess)
				{
					res += _penaltyLine.Add();
				}
			}
			return res;
		}
		
		/// <summary>
		/// Called when the approval applet closes. A null argument array leaves the popup open.
		/// Otherwise the penalty is saved, the returned adjustment is linked to it, and on success
		/// the popup closes reporting a Waive run.
		/// </summary>
		public Result OnAdjustmentApprovalPopupClose(params object[] arrInfo)
		{
			Result res = Result.Success;
			if (arrInfo != null)
			{
				res += SavePenaltyAdjustment(arrInfo);

				//Display in main page success message box
				if (res.IsSuccess)
				{
					res += CloseModalView(true, PenaltyRunType.Waive);
				}
			}
			return res;
		}
		#endregion

		#region -- Display Success Message  --
		/// <summary>
		/// Adds the penalty record first so that it has a key, then stores that key on the
		/// adjustment returned by the approval applet and updates the adjustment. With an empty
		/// argument array, only the penalty is added.
		/// </summary>
		private Result SavePenaltyAdjustment(params object[] arrInfo)
		{
			Result res = Result.Success;
			//Save or Add the penalty run transaction.
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;
			if (_penalty != null)
			{
				res += _penalty.Add();
				if (res.IsSuccess && arrInfo.Length > 0)
				{
					IAdjustment _adjustment = arrInfo[0] as IAdjustment;
					if (_adjustment != null)
					{
						_adjustment.Penalty.PenaltyKey = _penalty.PenaltyKey;
						res += _adjustment.Update();
					}
					else
					{
						res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Adjustment component is null in SavePenaltyAdjustment()");
					}
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in SavePenaltyAdjustment()");
			}
			return res;
		}

		/// <summary>
		/// Reloads the penalty by key after the commit, and opens the success message box only if
		/// that reload worked.
		/// </summary>
		private Result DisplaySuccessMessage()
		{
			Result res = Result.Success;
			IPenalty _penalty = base.CompList.GetByID(_PENALTY) as IPenalty;

			if (_penalty != null)
			{
				res += _penalty.LoadByKey();
				if (res.IsSuccess)
				{
					res = OpenMessageBox("Waive Penalty Successful.", CmdShowMessageBox.MessageBoxType.Success);
				}
			}
			else
			{
				res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.ErrorMustCancelOperation, "Penalty component is null in DisplaySuccessMessage()");
			}
			return res;
		}
		#endregion

		#region -- Error Codes --
		/// <summary>
		/// Codes carried by the Result objects this applet raises, which callers can use to tell a
		/// missing component from a failed load or operation.
		/// </summary>
		public struct ResultCodesApplet
		{
			public const long NULLComponent = 0L;
			public const long FAILEDLoad = 1L;
			public const long NOTFOUNDData = 2L;
			public const long FAILEDOperation = 3L;
		}
		#endregion
	}
}
