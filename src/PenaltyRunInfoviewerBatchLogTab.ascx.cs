/*
 * Code-behind for a user control with a grid that has USEREXCEPTIONKEY, ACCOUNTKEY and PROCESSKEY
 * columns, placed in two group areas. Its load handler is empty, so the control does no work of
 * its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Welririx.Billing
{
	public class PenaltyRunInfoviewerBatchLogTab : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.GroupArea gaExceptionDetail;
		protected Welririx.UI.Web.Controls.Grid grdException;
		protected Welririx.UI.Web.Controls.GridColumn USEREXCEPTIONKEY;
		protected Welririx.UI.Web.Controls.GridColumn ACCOUNTKEY;
		protected Welririx.UI.Web.Controls.GridColumn PROCESSKEY;
		protected Welririx.UI.Web.Controls.GroupArea gaException;

		private void Page_Load(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so Page_Load is attached before the Load
		/// event can fire.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
