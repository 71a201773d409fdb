/*
 * Code-behind for the CreatePenaltyRunTaskManager.ascx control that the applet's PageUrl points
 * at; its load handler does nothing.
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
	public class CreatePenaltyRunTaskManager : System.Web.UI.UserControl
	{
		protected void Page_Load(object sender, EventArgs e)
		{		

		}
	}
	
}
