namespace Welririx.Billing
{
    using System;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web.Bindings;
	using Welririx.UI.Web.Bindings.Data;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.Events;
	using Welririx.UI.Web;

	/// <summary>
	/// Code-behind for the penalty schedule control; the start date box and group area are bound
	/// from the markup.
	/// </summary>
	public class PenaltySchedule : System.Web.UI.UserControl
	{
		protected Welririx.UI.Web.Controls.EditBox	ebPenaltyStartDateTime;
		protected Welririx.UI.Web.Controls.GroupArea	gaPenaltySchedule;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The start date and time box begins with the current date and time, which a run now uses.
			if (ebPenaltyStartDateTime.Text.Length == 0)
				ebPenaltyStartDateTime.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		override protected void OnInit(EventArgs e)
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
	}

	/// <summary>
	/// Code-behind for the penalty summary page; the fields map to markup controls by their IDs.
	/// </summary>
	public class PenaltySummary :  Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.Label lblPenalty;
		protected Welririx.UI.Web.Controls.TextTemplate ttTotalTime;
		protected Welririx.UI.Web.Controls.TextTemplate ttCompletionTime;
		protected Welririx.UI.Web.Controls.Label lbladded;
		protected Welririx.UI.Web.Controls.Label lblPenaltyNo;
		protected Welririx.UI.Web.Controls.Label lblTotalTime;
		protected Welririx.UI.Web.Controls.Label lblCompletiontime;
		protected Welririx.UI.Web.Controls.NavigationBar nbCreatePenaltySummary;
		protected Welririx.UI.Web.Controls.Label lblPenaltyKey;
		protected Welririx.UI.Web.Controls.Label lblAddAnother;
		protected Welririx.UI.Web.Controls.Label lblElapsedTime;
		protected Welririx.UI.Web.Controls.Label lblCompletedTime;
		protected Welririx.UI.Web.Controls.Label label1;

		private void Page_Load(object sender, System.EventArgs e) {}

		override protected void OnInit(EventArgs e)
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
	}

	/// <summary>
	/// Code-behind for the one-off penalty run page; the fields map to markup controls by their
	/// IDs.
	/// </summary>
	public class PenaltyRunOneOff : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox	ebProjectedDate;
		protected Welririx.UI.Web.Controls.GroupArea gaOneOff;
		protected Welririx.UI.Web.Controls.NavigationBar nbOneOffRun;
		protected Welririx.UI.Web.Controls.EditBox ebSuccess;
		
		private void Page_Load(object sender, System.EventArgs e) {}

		override protected void OnInit(EventArgs e)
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
		/// Handler named in the markup for the success box; it does nothing but must exist for the
		/// binding.
		/// </summary>
		protected void ebSuccess_TextChanged(object sender, System.EventArgs e)
		{
		
		}
	}

}
