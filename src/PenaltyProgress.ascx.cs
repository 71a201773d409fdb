using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;
namespace Welririx.Billing
{
	#region PenaltyProgress page

	/// <summary>
	/// Progress panel for a running penalty run; labels are filled from outside this class.
	/// </summary>
	public class PenaltyProgress : System.Web.UI.UserControl
	{
        /// <summary>
        /// Field names must match control IDs in the .ascx markup or they stay null.
        /// </summary>
        protected Button btnRefresh;
        protected Label lblProgress;
        protected Label lblPercentageProgress;
        protected Label lblAPM;
        protected Label lblTotalAccount;
        protected Label lblProcessedAccountsNo;
        protected Label lblAccountsProcessed;
        protected Label lblAverageAPM;
        protected Label lblElapsedTimeSoFar;
        protected Label lblOutOf;
        protected Label lblPercent;
        protected Label lblTotalAccounts;
        protected Label lblEstimateTime;
        protected Label lblTimeLeft;
        protected GroupArea gaPenaltyProgress;
        protected Label lblTimeElapsedSoFar;
        #region Event Handlers
        private void Page_Load(object sender, EventArgs e)
		{
		}
		#endregion

		#region OnInit Override
		/// <summary>
		/// Designer wiring runs before base.OnInit so Page_Load is hooked before Init finishes.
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
	#endregion PenaltyProgress page
}
