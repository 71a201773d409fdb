using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.UDF;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	///		Summary description for PenaltyInfoviewer.
	/// </summary>
	public class	PenaltyInfoviewer : InfoViewerPage
	{
		/// <summary>
		/// Fields map by name to controls in the markup; a rename must be made in both places.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lblPenaltyRunKey;
		protected EditBox ebDescription;
		protected GroupArea gaBillRun;
		protected NavigationBar nbBillRunInfoviewer;
		protected TabPane tpPenaltyRun;
		protected Welririx.UI.Web.Controls.Label lblRunText;
		protected TabPage tabReversed;

	    private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
        /// <summary>
        /// Designer wiring comes before base.OnInit so the base viewer sees the attached Load
        /// handler.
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
