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
	#region PenaltyLookupPopup page

	/// <summary>
	/// Route picker markup used by PenaltyRoutePopupApplet; the grid route column supplies the
	/// value read back by the lookup.
	/// </summary>
	public class PenaltyRoutePopup : System.Web.UI.UserControl
	{
        /// <summary>
        /// Fields are bound by control ID in the .ascx file.
        /// </summary>
        protected EditBox ebDescription;
        protected EditBox ebCycle;
        protected SearchGridLayout SearchGridLayout1;
        protected GridColumn gcRouteId;
        protected GridColumn gcDescription;
        protected GridColumn gcCycle;
        protected Grid gridRoute;
        protected EditBox ebRouteId;
        #region Event Handlers
        private void Page_Load(object sender, EventArgs e)
		{
		}
		#endregion

		#region OnInit Override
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
	#endregion PenaltyLookupPopup page    
}
