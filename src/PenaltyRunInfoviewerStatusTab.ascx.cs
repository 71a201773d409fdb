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
	#region PenaltyRunInfoviewerStatusTab page

	/// <summary>
	/// Status tab showing a run's parameters, totals and the embedded progress control.
	/// </summary>
	public class PenaltyRunInfoviewerStatusTab : System.Web.UI.UserControl
	{
        /// <summary>
        /// Fields are bound by control ID from the .ascx markup.
        /// </summary>
        protected GroupArea gaStatus;
        protected TextTemplate ttTotalException;
        protected GroupArea gaDetails;
        protected EditBox ebBillType;
        protected EditBox ebCycle;
        protected GroupArea gaParameters;
        protected GroupArea GroupArea2;
        protected EditBox ebAccountGroup;
        protected EditBox ebAccountSubgroup;
        protected EditBox ebRoute;
        protected EditBox ebPenaltyRunStartDateTime;
        protected CheckBox chkReverseRun;
        /// <summary>
        /// The progress panel is hosted through this container rather than declared directly.
        /// </summary>
        protected UserControlContainer uccPenaltyRunProgress;
        protected TextTemplate ttTotalAccounts;
        protected GroupArea GroupArea1;
        #region Event Handlers
        private void Page_Load(object sender, EventArgs e)
		{
			// The start date and time box begins with the current date and time, which a run now uses.
			if (ebPenaltyRunStartDateTime.Text.Length == 0)
				ebPenaltyRunStartDateTime.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
		#endregion

		#region OnInit Override
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached in time.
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
	#endregion PenaltyRunInfoviewerStatusTab page
}
