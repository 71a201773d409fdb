using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Data;
namespace Welririx.Billing
{
	#region PenaltyLookup page
	/// <summary>
	/// Penalty run lookup page
	/// </summary>
	public class PenaltyLookup : System.Web.UI.UserControl
	{
        /// <summary>
        /// Control fields are bound by ID from the .ascx markup, so each name must match a control
        /// ID there; renaming one leaves it null.
        /// </summary>
        protected EditBox ebPenaltyRun;
        protected EditBox ebDescription;
        protected EditBox ebBillType;
        protected EditBox ebSubgroup;
        protected EditBox ebInitiatedBy;
        protected EditBox ebInitiatedOn;
        protected EditBox ebNumberofAccounts;
        protected EditBox ebGroup;
        protected EditBox ebCycle;
        protected SearchGridLayout sglContainer;
        protected DropDownBox ddbPenaltyRunType;
        protected GroupArea gaLookup;
        protected GroupArea gaPenaltyRunResults;
        protected EditBox ebRoute;
        protected Grid gdPenaltyRunResults;
		#region Event Handlers
		/// <summary>
		/// Load handler is empty; search behaviour lives in PenaltyLookupApplet, which finds these
		/// controls by ID.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
		}

		#endregion

		#region OnInit Override
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached before the
		/// control's Init completes.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
	#endregion
}
