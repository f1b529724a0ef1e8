using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using PersistDataLayer;

namespace dorvenex
{
	public class prxml : System.Web.UI.Page
	{
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		
			string SQLComando = "";
			string varRetorno = "";
			//Faz a captação do tipo de operação
			int varOperacao = System.Convert.ToInt16(Request["op"]);
			//Cria a instancia para classe DataLayer
			DataLayer dlnConsulta = new DataLayer();
			//Cria a instancia de leitura de dados
			SqlDataReader drdConsulta = null;
			//As operações com usuário (uid) valem só para o usuário da sessão (diaglogin.aspx ou operação 110)
			if(Request["uid"] != null && Request["uid"] != (string)Session["UsuarioId"])
				this.desviarPaginaErro("prxml.aspx", "OP" + varOperacao, "Sessão", "Usuário fora da sessão: " + Request["uid"]);
			//Cria a instancia do formato XML
			XmlTextWriter tmpXmlWriter=new XmlTextWriter(Response.OutputStream, System.Text.Encoding.UTF8);
			tmpXmlWriter.WriteStartDocument();
			switch(varOperacao){
				case 110:
					//Operação para validar o usuário em qualquer sistema.
					//Verifica se o login está correto
					try{
						SQLComando = "SELECT IdUsuario, Login, Senha FROM tUsuario WHERE Status = 1 AND Login = '" +Request["us"].ToString().Replace("'", "''")+"'";
						drdConsulta = dlnConsulta.ExecuteSqlDataReader(SQLComando);
						if(!drdConsulta.HasRows)
							//Caso não exita o login
							varRetorno = "-10";

						drdConsulta.Close();

						//Criptografa a senha no formato MD5
						MD5 md5 = new MD5CryptoServiceProvider();
					
						UTF8Encoding enc = new UTF8Encoding();
						Byte [] Valor;

						//Cria a instância de conecção para efeitos de bind
						SqlConnection Conecta=null;
					
						//executando a criptografia
						Valor = md5.ComputeHash(enc.GetBytes(Request["sn"].ToUpper()));
						//Retorna o cursor da tabela com o registro referente
						//ao login e senha informados conforme abaixo
						SqlParameter pmUser=new SqlParameter("@Senha", System.Data.SqlDbType.Binary,16);
						pmUser.Value=Valor;
						//Monta o comando SQL
						SQLComando = "SELECT IdUsuario, Nivel FROM tUsuario WHERE Login = @Login AND Senha = @Senha";
					
						//Executa os comandos SQL
						Conecta = dlnConsulta.Connect();
						Conecta.Open();
						SqlCommand myCommand = new SqlCommand(SQLComando, Conecta);
						myCommand.Parameters.Add(pmUser);
						myCommand.Parameters.Add(new SqlParameter("@Login", Request["us"].ToString()));
						drdConsulta = myCommand.ExecuteReader ();
					
						drdConsulta.Read();

						if(varRetorno == "-10")
							//Login inexistente ou inativo: a resposta continua -10
							drdConsulta.Close();
						else if(!drdConsulta.HasRows){
							//Caso não encontre um usuário no banco de dados
							varRetorno = "-20";
							drdConsulta.Close();
						}
						else
						{
							if(drdConsulta.HasRows){

								//Verifica o nível do usuario
								//Se não for 2 indica nível errado
								if (drdConsulta.GetValue(1).ToString() !="2"){
									varRetorno = "-30";
								}
								else
								{
									varRetorno = drdConsulta.GetValue(0).ToString();
									//Guarda o usuário validado para as operações com uid
									Session["UsuarioId"] = varRetorno;
								}
								drdConsulta.Close();
							}
						}
						Conecta.Close();
						//Escreve o arquivo no formato xml

						tmpXmlWriter.WriteStartElement("Validacao");							
						tmpXmlWriter.WriteElementString("IdCliente",varRetorno);
						tmpXmlWriter.WriteEndElement();					
						myCommand = null;
						md5.Clear();
						md5 = null;
						enc = null;
					
					}catch(Exception err) {
						//Caso exista uma exceção
						this.desviarPaginaErro("prxml.aspx", "OP110", err.Source, err.Message);
					}
					break;	
				case 1100: 
					try{
						//Operação exclusica do web pr
						//Monta a lista de parâmetros de entrada da Stored Procedure
						dlnConsulta.AddParameter("@IDTerminal", System.Convert.ToInt64(Request["vid"]));
						dlnConsulta.AddParameter("@Criterio", Request["ct"].ToString());
						
						//os trechos a seguir são para testes dos valores passados
						long iTerm = System.Convert.ToInt64(Request["vid"]);						
						string criterio = Request["ct"].ToString();
						
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1100XML");

						if(drdConsulta.HasRows) {						
							tmpXmlWriter.WriteStartElement("TranspFrotasVeic");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Veiculo");
								tmpXmlWriter.WriteElementString("Transportadora",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Frota",drdConsulta.GetValue(1).ToString());
								tmpXmlWriter.WriteElementString("IDTerminal",drdConsulta.GetValue(2).ToString()); 
								tmpXmlWriter.WriteElementString("VeiculoN",drdConsulta.GetValue(3).ToString());
								tmpXmlWriter.WriteElementString("Placas",drdConsulta.GetValue(4).ToString());
								tmpXmlWriter.WriteElementString("AcessoWeb",drdConsulta.GetValue(5).ToString());
								tmpXmlWriter.WriteElementString("Status",drdConsulta.GetValue(6).ToString());
								tmpXmlWriter.WriteEndElement();
							}						
							tmpXmlWriter.WriteEndElement();
						} else {												
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0: vid="+iTerm.ToString()+" ct="+criterio);
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1100", err.Source, err.Message);
					}
					break;


				case 1105: 
					try{
						//Operação exclusica do web pr
						//Monta a lista de parâmetros de entrada da Stored Procedure
						dlnConsulta.AddParameter("@UsuarioId", System.Convert.ToInt32(Request["uid"]));
						dlnConsulta.AddParameter("@Criterio", Request["ct"].ToString());
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1105XML");
						if(drdConsulta.HasRows) {
							
							tmpXmlWriter.WriteStartElement("TranspFrotasVeic");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Veiculo");
								tmpXmlWriter.WriteElementString("Transportadora",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Frota",drdConsulta.GetValue(1).ToString());
								tmpXmlWriter.WriteElementString("IDTerminal",drdConsulta.GetValue(2).ToString()); 
								tmpXmlWriter.WriteElementString("VeiculoN",drdConsulta.GetValue(3).ToString());
								tmpXmlWriter.WriteElementString("Placas",drdConsulta.GetValue(4).ToString());
								tmpXmlWriter.WriteElementString("Permissao",drdConsulta.GetValue(5).ToString());
								tmpXmlWriter.WriteEndElement();

							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1105", err.Source, err.Message);
					}
					break;
				//listagem de frotas
				case 1125: 
					try{
						//Operação exclusica do web pr
						
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1125XML");
						if(drdConsulta.HasRows) {						
							tmpXmlWriter.WriteStartElement("Frotas");
							
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Frota");
								tmpXmlWriter.WriteElementString("IDFrota",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("FrotaN",drdConsulta.GetValue(1).ToString()); 
								tmpXmlWriter.WriteEndElement();
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1125", err.Source, err.Message);
					}
					break;			
	
				//listagem de veiculos de uma frota
				case 1130: 
					try{
						dlnConsulta.AddParameter("@IDFrota", System.Convert.ToInt32(Request["fid"]));
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1130XML");
						if(drdConsulta.HasRows) {
							tmpXmlWriter.WriteStartElement("Frota");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteElementString("IDTerminal",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Placas",drdConsulta.GetValue(1).ToString()); 
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1130", err.Source, err.Message);
					}
					break;

				//listagem de classes	
				case 1140: 
					try{
						//Operação exclusica do web pr
						SQLComando = "Select IdClasse, Nome From tClasses Where Visivel = 1";
						//Complementa o comando SQL
						SQLComando += " ORDER BY Nome";

						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSqlDataReader(SQLComando);						
						if(drdConsulta.HasRows) {
							tmpXmlWriter.WriteStartElement("Classes");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Classe");
								tmpXmlWriter.WriteElementString("IdClasse",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Nome",drdConsulta.GetValue(1).ToString()); 
								tmpXmlWriter.WriteEndElement();
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1140", err.Source, err.Message);
					}
					break;

				case 1150: 
					try{
						//Operação exclusica do web pr
						//Seleciona as empresas que o usuario tem acesso
						string uid = System.Convert.ToInt64(Request["uid"].ToString()).ToString();

						SQLComando = "SELECT " +
							" a.IdRefer, " +
							" IsNull(a.Nome, '') AS Nome, " +
							" IsNull(a.RuaAv,'') AS RuaAv, " +
							" IsNull(a.Bairro,'') AS Bairro, " +
							" IsNull(a.Cidade,'') AS Cidade, " +
							" IsNull(a.UF, '') AS UF, " +
							" case  when b.UsuarioId is null then 0 " +
							" else 1 end as HabilRefer" +
							" FROM tRefer a, tReferUsuario b" +
							" WHERE 1=1 and b.UsuarioId =" + uid;
						
						//Altera a consulta caso tenha uma seleção...
						

						if(Request["sl"].ToString()!="T"){
							string tp = Request["sl"].ToString();
							switch(tp)
							{
								case "A":
									SQLComando += " and a.idRefer = b.idRefer";
									break;
								default:
									SQLComando += " and a.idRefer *= b.idRefer  and a.idRefer not in "+
									"(select idRefer from tReferUsuario  where idRefer = a.idRefer and "+
									"UsuarioId =" + uid +")";
									break;

							}

						}else{
							SQLComando += " and a.idRefer *= b.idRefer";
						}

						SQLComando += " ORDER BY Nome";
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSqlDataReader(SQLComando);
						if(drdConsulta.HasRows) {
							tmpXmlWriter.WriteStartElement("Referencia");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Referer");
								tmpXmlWriter.WriteElementString("IdRefer",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Nome",drdConsulta.GetValue(1).ToString()); 
								tmpXmlWriter.WriteElementString("RuaAv",drdConsulta.GetValue(2).ToString()); 
								tmpXmlWriter.WriteElementString("Bairro",drdConsulta.GetValue(3).ToString()); 
								tmpXmlWriter.WriteElementString("Cidade",drdConsulta.GetValue(4).ToString()); 
								tmpXmlWriter.WriteElementString("UF",drdConsulta.GetValue(5).ToString()); 
								tmpXmlWriter.WriteElementString("HabilRefer",drdConsulta.GetValue(6).ToString()); 
								tmpXmlWriter.WriteEndElement();
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1150", err.Source, err.Message);
					}
					break;			

				case 1160: 
					try{
						//Operação exclusica do web pr
						//Monta a lista de parâmetros de entrada da Stored Procedure
						dlnConsulta.AddParameter("@Criterio", Request["ct"].ToString());
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1160XML");
						if(drdConsulta.HasRows) {
							tmpXmlWriter.WriteStartElement("TranspFrotasVeic");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Veiculo");
								tmpXmlWriter.WriteElementString("Transportadora",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Frota",drdConsulta.GetValue(1).ToString());
 								tmpXmlWriter.WriteElementString("IDTerminal",drdConsulta.GetValue(2).ToString());
								tmpXmlWriter.WriteElementString("VeiculoN",drdConsulta.GetValue(3).ToString());
								tmpXmlWriter.WriteElementString("Placas",drdConsulta.GetValue(4).ToString());
								//permissao de acesso 
								tmpXmlWriter.WriteElementString("Permissao",drdConsulta.GetValue(5).ToString());

								tmpXmlWriter.WriteEndElement();
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("NoValue");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1160", err.Source, err.Message);
					}
					break;

				case 1170: 
					try{
						//Operação exclusica do web pr
						//Monta a lista de parâmetros de entrada da Stored Procedure
						string criterio = Request["ct"].ToString();
						string IdFunc = Request["idfunc"].ToString();
						dlnConsulta.AddParameter("@IDFunc", IdFunc);
						dlnConsulta.AddParameter("@Criterio", criterio);
						//Captura os dados
						drdConsulta = dlnConsulta.ExecuteSpDataReader("webOP1170XML");
						if(drdConsulta.HasRows) {
							tmpXmlWriter.WriteStartElement("TranspFrotasVeic");
							while(drdConsulta.Read()) {
								tmpXmlWriter.WriteStartElement("Veiculo");
								tmpXmlWriter.WriteElementString("Transportadora",drdConsulta.GetValue(0).ToString());
								tmpXmlWriter.WriteElementString("Frota",drdConsulta.GetValue(1).ToString());
								tmpXmlWriter.WriteElementString("IDTerminal",drdConsulta.GetValue(2).ToString()); 
								tmpXmlWriter.WriteElementString("VeiculoN",drdConsulta.GetValue(3).ToString());
								tmpXmlWriter.WriteElementString("Placas",drdConsulta.GetValue(4).ToString());

								tmpXmlWriter.WriteElementString("Permissao",drdConsulta.GetValue(5).ToString());

								tmpXmlWriter.WriteEndElement();
							}
							tmpXmlWriter.WriteEndElement();
						} else {
							tmpXmlWriter.WriteStartElement("Erro");
							tmpXmlWriter.WriteElementString("NoValue","0");
							tmpXmlWriter.WriteEndElement();
						}
						drdConsulta.Close();
						drdConsulta = null;
					}catch(Exception err) {
						this.desviarPaginaErro("prxml.aspx", "OP1170", err.Source, err.Message);
					}

					break;
				default:
					
					tmpXmlWriter.WriteStartElement("controle");					
					tmpXmlWriter.WriteElementString("versao",System.Configuration.ConfigurationSettings.AppSettings["Version"]);					
					tmpXmlWriter.WriteEndElement();
					break;
			}					
	
			tmpXmlWriter.WriteEndDocument();
			tmpXmlWriter.Close();
			tmpXmlWriter=null;
			dlnConsulta=null;
			Response.End();
			
		}

		private void desviarPaginaErro (string pagina, string rotina, string srce, string mensagem)
		{
			String queryString = Request.ServerVariables.Get("QUERY_STRING");
			string remoteIP = Request.ServerVariables.Get("REMOTE_ADDR");
			Response.Redirect("erroiaw.aspx?pag=" + Server.UrlEncode(pagina) + "&rot=" + Server.UrlEncode(rotina) + "&src=" + Server.UrlEncode(srce) + "&msg=" + Server.UrlEncode(mensagem) + "&ip=" + Server.UrlEncode(remoteIP) + "&qry=" + Server.UrlEncode(queryString));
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
