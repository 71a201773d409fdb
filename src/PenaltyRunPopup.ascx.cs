using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.UDF;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Security;

namespace Welririx.Billing 
{
	/// <summary>
	///		Summary description for PenaltyRunPopup.
	/// </summary>
	public class	PenaltyRunPopup : System.Web.UI.UserControl
	{
		/// <summary>
		/// Each field is bound to the control with the same ID in the markup, or it stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.SearchGridLayout sglPenaltyRun;
		protected Welririx.UI.Web.Controls.EditBox EditBox1;
		protected Welririx.UI.Web.Controls.EditBox EditBox2;
		/// <summary>
		/// gcRouteId and gcDescription are columns of gdPenaltyRun, which lists the runs found by
		/// PenaltyRunPopupApplet.
		/// </summary>
		protected Welririx.UI.Web.Controls.GridColumn gcRouteId;
		protected Welririx.UI.Web.Controls.EditBox ebPenaltyKey;
		protected Welririx.UI.Web.Controls.EditBox ebDescription;
		protected Welririx.UI.Web.Controls.Grid gdPenaltyRun;
		protected Welririx.UI.Web.Controls.GridColumn gcDescription;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent goes before base.OnInit so Page_Load is wired before Load fires.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
	}
}
