using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Billing;

namespace Welririx.Billing
{
	#region PenaltyRunWaivePenalty page

	/// <summary>
	/// Page for waiving penalties; derives from the framework Page, not the plain ASP.NET one.
	/// </summary>
	public class PenaltyRunWaivePenalty : Welririx.UI.Web.Controls.Page
	{
        /// <summary>
        /// Field names must match control IDs in the .aspx markup.
        /// </summary>
        protected EditBox ebProjectedDate;
        protected GroupArea gaOneOff;
        protected NavigationBar nbOneOffRun;
        protected EditBox ebSuccess;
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
		/// <summary>
		/// Handler is empty, so a text change in the success box has no effect.
		/// </summary>
		protected void ebSuccess_TextChanged(object sender, EventArgs e)
		{

		}
		#endregion
	}
	#endregion PenaltyRunWaivePenalty page
}
