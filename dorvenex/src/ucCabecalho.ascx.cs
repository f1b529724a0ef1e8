using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PersistDataLayer;

namespace dorvenex
{
	public class ucCabecalho : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.HyperLink hlkHome;
		protected System.Web.UI.WebControls.HyperLink hlkSair;

		private void Page_Load(object sender, System.EventArgs e)
		{			
			// Response.Redirect(string) ends the response, so nothing else on the page runs for a
			// session without "UsuarioId".
			if(Session["UsuarioId"] == null)
				Response.Redirect("diaglogin.aspx");
		}

		#region Web Form Designer generated code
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
		#endregion
	}
}
