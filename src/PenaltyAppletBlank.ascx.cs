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
	///		Summary description for PenaltyAppletBlank.
	/// </summary>
	public class	PenaltyAppletBlank : System.Web.UI.UserControl
	{
		/// <summary>
		/// This control renders nothing of its own and only holds a place where a penalty control
		/// can be swapped in.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
        /// <summary>
        /// The handler is wired before base.OnInit, the same order as the other penalty pages.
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
