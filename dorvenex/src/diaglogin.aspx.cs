using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;
using PersistDataLayer;

namespace dorvenex
{
	public class diaglogin : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox txtLogin;
		protected System.Web.UI.WebControls.TextBox txtSenha;
		protected System.Web.UI.WebControls.Button btnEntrar;
		protected System.Web.UI.WebControls.Label lblMensagem;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Aberta de novo, a página encerra a sessão (hlkSair do cabeçalho)
			if (!IsPostBack)
				Session.Abandon();
		}

		private void btnEntrar_Click(object sender, System.EventArgs e)
		{
			try {
				// Mesma regra da operação 110 do prxml.aspx: usuário ativo, senha MD5 em maiúsculas, nível 2
				DataLayer c = new DataLayer();
				c.AddParameter("@Login",txtLogin.Text);
				SqlDataReader dr = c.ExecuteSqlDataReader("SELECT IdUsuario, Nivel, Senha FROM tUsuario WHERE Status = 1 AND Login = @Login");
				byte[] senha = new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(txtSenha.Text.ToUpper()));
				if (!dr.Read())
					lblMensagem.Text = "Login inexistente ou inativo.";
				else if (BitConverter.ToString((byte[])dr.GetValue(2)) != BitConverter.ToString(senha))
					lblMensagem.Text = "Senha incorreta.";
				else if (dr.GetValue(1).ToString() != "2")
					lblMensagem.Text = "Usuário sem acesso (nível diferente de 2).";
				else {
					Session["UsuarioId"] = dr.GetValue(0).ToString();
					Session["Usuario"] = txtLogin.Text;
				}
				dr.Close();
			} catch (System.Exception ex) {
				desviarPaginaErro("diaglogin.aspx","Entrar",ex.Source,ex.Message);
			}
			if (Session["UsuarioId"] != null)
				Response.Redirect("default.aspx");
		}

		private void desviarPaginaErro(string pagina, string rotina, string srce, string mensagem)
		{
			string qry = Request.ServerVariables.Get("QUERY_STRING");
			string ip	= Request.ServerVariables.Get("REMOTE_ADDR");

			Response.Redirect("erroiaw.aspx?pag="+Server.UrlEncode(pagina)+"&rot="+Server.UrlEncode(rotina)+"&src="+Server.UrlEncode(srce)+"&msg="+Server.UrlEncode(mensagem)+"&ip="+Server.UrlEncode(ip)+"&qry="+Server.UrlEncode(qry));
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
			this.btnEntrar.Click += new System.EventHandler(this.btnEntrar_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
