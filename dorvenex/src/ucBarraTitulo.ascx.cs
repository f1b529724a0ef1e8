using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using PersistDataLayer;

namespace dorvenex
{
	public class ucBarraTitulo : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label lblTitulo;
		protected System.Web.UI.WebControls.Label lblUsuarioBarra;
		protected System.Web.UI.WebControls.Label lblDataBarra;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Throws NullReferenceException when "Usuario" is absent from the session, so this
			// control must only appear on pages that run after login.
			lblUsuarioBarra.Text = Session["Usuario"].ToString();
			// The "/" in this format is replaced by the current culture's date separator, so the
			// output is not always slash-separated.
			lblDataBarra.Text = string.Format("{0:dd/MM/yyyy}",DateTime.Now);			
		}

		public string Titulo{get {return lblTitulo.Text;} set {lblTitulo.Text = value;} }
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
