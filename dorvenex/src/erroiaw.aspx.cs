/*
 * Shows an error report whose page, routine, source and message come from the query string, and
 * appends one tab-separated line per visit to a daily log file under the errorLog folder.
 * Page_Load fills the four labels first and then calls DebugLog, whose exceptions are swallowed so
 * the page still renders.
 */
namespace dorvenex
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.IO;
	using System.Text;

	/// <summary>
	///		Summary description for erroiaw.
	/// </summary>
	public class Erroiaw : System.Web.UI.Page
	{
		/// <summary>
		/// Each label shows one query value handed over by the redirect that brings the caller
		/// here.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblPagina;
		protected System.Web.UI.WebControls.Label lblRotina;
		protected System.Web.UI.WebControls.Label lblSource;
		protected System.Web.UI.WebControls.Label lblMensagem;

		/// <summary>
		/// Each label gets its query value, or "[Vazio]" when the value is absent, HTML-encoded so
		/// text from the URL is shown literally instead of being read as markup.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			lblPagina.Text = Server.HtmlEncode((Request["pag"]!=null)?Request["pag"].ToString():"[Vazio]");
			lblRotina.Text = Server.HtmlEncode((Request["rot"]!=null)?Request["rot"].ToString():"[Vazio]");
			lblSource.Text = Server.HtmlEncode((Request["src"]!=null)?Request["src"].ToString():"[Vazio]");
			lblMensagem.Text = Server.HtmlEncode((Request["msg"]!=null)?Request["msg"].ToString():"[Vazio]");

			DebugLog();
		}

		/// <summary>
		/// Logs pag, ip, qry and msg; rot and src are shown on the page but not written. Returns
		/// false if any step throws, true otherwise.
		/// </summary>
		private bool DebugLog()
		{
			try
			{
				// Parametros
				string pag = (Request["pag"]!=null)?Request["pag"].ToString():"[Vazio]";
				string ip = (Request["ip"]!=null)?Request["ip"].ToString():"[Vazio]";
				string qry = (Request["qry"]!=null)?Request["qry"].ToString():"[Vazio]";
				string msg = (Request["msg"]!=null)?Request["msg"].ToString():"[Vazio]";

				// Gera nome do arquivo
				if(Directory.Exists(Server.MapPath("errorLog")) == false) 
					Directory.CreateDirectory(Server.MapPath("errorLog"));
				DateTime dte = System.DateTime.Now;
				// Day and month are zero-padded to two digits, so day 5 of month 3 gives "05" and
				// "03", followed by the year, which yields one ddMMyyyy file per calendar day.
				string dt_d = (dte.Day>9?dte.Day.ToString():"0"+dte.Day.ToString());
				string dt_m = (dte.Month>9?dte.Month.ToString():"0"+dte.Month.ToString());
				string dt_a = (dte.Year>9?dte.Year.ToString():"0"+dte.Year.ToString());
				string filename = dt_d + dt_m + dt_a; 

				// Cria arquivo de log
				StreamWriter sw = new StreamWriter(Server.MapPath("errorLog/"+filename+".log"), true, Encoding.UTF8);
				// The file is opened in append mode, so every error on the same day accumulates in
				// one file; the bracketed timestamp uses the server's default date format.
				sw.WriteLine
					("["+DateTime.Now+"]"+"\t"+pag+"\t"+ip+"\t"+qry+"\t"+msg);
				sw.Close();
			}
			catch(System.Exception)
			{
				return false;
			}
			return true;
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
