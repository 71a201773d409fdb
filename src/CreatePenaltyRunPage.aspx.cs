using System;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Security;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	///		Summary description for CreatePenaltyRunPage.
	/// </summary>
	public class	CreatePenaltyRunPage : Page
	{
		/// <summary>
		/// The protected fields are bound by name to server controls declared in the markup, so
		/// renaming one here or there alone leaves it null at run time.
		/// </summary>
		protected NavigationBar nbPenalty;
		protected UserControlContainer uccPenaltySchedule;
		protected Welririx.UI.Web.Controls.Label lblParameters;
		protected EditBox ebBillType;
		protected EditBox ebCycle;
		protected EditBox ebDescription;
		protected EditBox ebAddressRoute;
		protected GroupArea gaPenalty;
		protected EditBox ebAccountSubGroup;
		protected EditBox ebAccountGroup;
		protected GroupArea gaPenaltyRun;
		protected UserControlContainer uccPenaltyProgress;

	    /// <summary>
	    /// Page_Load is empty; parameter and progress handling live in the controls placed on this
	    /// page.
	    /// </summary>
	    private void Page_Load(object sender, System.EventArgs e)
		{

		}

		#region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so Page_Load is attached before the page's
        /// load phase raises Load.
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
