using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Core;

namespace Welririx.Billing
{
	#region PenaltyRunInfoviewerBillTab page

	/// <summary>
	/// Bills tab of the penalty run viewer; the grid is filled outside this class.
	/// </summary>
	public class PenaltyRunInfoviewerBillTab : System.Web.UI.UserControl
	{
        /// <summary>
        /// Fields must match control IDs in the .ascx markup.
        /// </summary>
        protected Grid grdBills;
        protected GroupArea GroupArea1;
        #region Event Handlers
        private void Page_Load(object sender, EventArgs e)
		{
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
	#endregion PenaltyRunInfoviewerBillTab page
}
