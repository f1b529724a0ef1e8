/*
 * Serves plain-text answers chosen by the numeric "op" query value: each branch calls a stored
 * procedure or parameterized SQL through PersistDataLayer.DataLayer and writes rows as
 * '#'-prefixed fields, each row ended by "<BR>". Before the switch, a "uid" that differs from
 * Session["UsuarioId"] sends the caller to erroiaw.aspx, and exceptions inside the branches go
 * there the same way through desviarPaginaErro, which puts the page, operation, source and message
 * in the query string. Text columns pass through tiraAcentos to drop accents. An unrecognized op
 * returns a small XML document with the configured version, and the page finishes with
 * Response.End.
 */
namespace dorvenex {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Xml;
	using System.Text; 
	using System.Web.Services;


	/// <summary>
	///		Summary description for preqtxt.
	/// </summary>
	public class preqtxt : System.Web.UI.Page {

		/// <summary>
		/// A missing op converts to 0 and falls to the default branch; a non-numeric value or one
		/// outside the Int16 range throws before any branch runs, outside every try block.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {

			#region
			// Método e variáveis
			int	op = Convert.ToInt16(Request["op"]);
			// One DataLayer serves the whole request; each branch adds its parameters with
			// AddParameter just ahead of the Execute call that uses them.
			PersistDataLayer.DataLayer c = new PersistDataLayer.DataLayer();
			SqlDataReader dr=null;
			string myq="";
			#endregion

			// As operações com usuário (uid) valem só para o usuário da sessão (diaglogin.aspx ou prxml.aspx op 110)
			if (Request["uid"]!=null && Request["uid"]!=(string)Session["UsuarioId"])
				desviarPaginaErro("preqtxt.aspx","OP"+op,"Sessão","Usuário fora da sessão: "+Request["uid"]);

			// The uid check above runs first, and because Response.Redirect with one argument ends
			// the response, a mismatched uid never reaches this switch.
			switch (op) {

				#region 210 - Pega Frotas x Usuário
				case 210 :
					try {
						// Convert.ToInt16 limits user ids to the Int16 range; a larger value
						// throws and is redirected to the error page.
						c.AddParameter("@UsuarioId",Convert.ToInt16(Request["uid"]));
						dr = c.ExecuteSpDataReader("webOP0210TXT");
						// With no rows the reply is just "#-10"; otherwise each row is written as
						// "#col0#col1#<BR>".
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write("#"+dr.GetValue(0).ToString()+"#"+dr.GetValue(1).ToString()+"#"+"<BR>");
							}
						}
						else
							Response.Write("#-10");

						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP210",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 220 - Pega Veículos x Frota
				case 220 :
					try {
						c.AddParameter("@UsuarioId",Convert.ToInt16(Request["uid"]));
						c.AddParameter("@IdFrota",Convert.ToInt16(Request["fid"]));
						dr = c.ExecuteSpDataReader("webOP0220TXT");
						if (dr.HasRows) {
							while (dr.Read()) {
								// Fourteen columns per row; only column 8 goes through
								// tiraAcentos.
								Response.Write
									("#"+dr.GetValue(0).ToString()+
									"#"+dr.GetValue(1).ToString()+
									"#"+dr.GetValue(2).ToString()+
									"#"+dr.GetValue(3).ToString()+
									"#"+dr.GetValue(4).ToString()+
									"#"+dr.GetValue(5).ToString()+
									"#"+dr.GetValue(6).ToString()+
									"#"+dr.GetValue(7).ToString()+
									"#"+tiraAcentos(dr.GetValue(8).ToString())+
									"#"+dr.GetValue(9).ToString()+
									"#"+dr.GetValue(10).ToString()+
									"#"+dr.GetValue(11).ToString()+
									"#"+dr.GetValue(12).ToString()+
									"#"+dr.GetValue(13).ToString()+
									"<BR>");
							}
						}

						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP220",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 225 - Pega Veículo Filtrado
				case 225 :
					try {
						// The fixed join is extended with a filter only for each of fid and vid
						// that is present, so with neither value the query returns every joined
						// row.
						myq = " SELECT DISTINCT " +
							"F.IDFrota, F.Nome_Frota, V.IdTerminal, V.Veiculo, Isnull(V.Placas, '') as Placas, " + 
							" convert(char(10), TE.DataHoraEm, 103) + ' ' + convert(char(10), TE.DataHoraEm, 108) as DataHoraEm, " +
							" TE.Latitude, TE.Longitude, TE.Localizacao, " +
							" Rumo = "+
							" Case TE.Rumo  "+
							"  WHEN 0 THEN 'Norte'  "+
							"  WHEN 1 THEN 'Nordeste'  "+
							"  WHEN 2 THEN 'Leste'  "+
							"  WHEN 3 THEN 'Sudeste'  "+
							"  WHEN 4 THEN 'Sul'  "+
							"  WHEN 5 THEN 'Sudoeste'  "+
							"  WHEN 6 THEN 'Oeste'  "+
							"  WHEN 7 THEN 'Noroeste'  "+
							"  WHEN 255 THEN '-'  "+
							" END, "+
							" Status = "+
							" Case TE.StatusVeic  "+
							"  WHEN 0 THEN 'Desativado'  "+
							"  WHEN 1 THEN 'Em Local Autorizado'  "+
							"  WHEN 2 THEN 'Em Trânsito'  "+
							"  WHEN 3 THEN 'Interrompido'  "+
							"  WHEN 4 THEN 'Bloqueado'  "+
							"  WHEN 5 THEN 'Em Manobra'  "+
							"  WHEN 6 THEN 'Rastreado'  "+
							"  ELSE '-'  "+
							" END,  "+
							" TE.Velocidade, TE.Ignicao, TE.Odometro"+
							" FROM  "+
							"	tFrota F, tVeiculo V, tTeleEvento TE, tGridVeiculos GV, tUsuarioWebRastreador UW"+
							" WHERE F.IDFrota = V.IDFrota "+
							" And V.IdTerminal = TE.IdTerminal "+
							" AND TE.IdSequencia = GV.IdSeq_Lastcnx_ok "+
							" AND UW.IdTerminal = V.IdTerminal";
						//
						if (Request["fid"]!=null) {
							// Values are passed as SQL parameters rather than concatenated into
							// the text, and converted as Int32.
							myq+=" AND F.IDFrota=@IDFrota";
							c.AddParameter("@IDFrota",Convert.ToInt32(Request["fid"]));
						}
						if (Request["vid"]!=null) {
							myq+=" AND V.IDTerminal=@IDTerminal";
							c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						}
						//
						dr = c.ExecuteSqlDataReader(myq);
						// The Rumo CASE has no ELSE, so a code other than 0–7 or 255 comes back
						// NULL and is written as an empty field; Status falls back to '-'.
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write
									("#"+dr.GetValue(0).ToString()+
									"#"+dr.GetValue(1).ToString()+
									"#"+dr.GetValue(2).ToString()+
									"#"+dr.GetValue(3).ToString()+
									"#"+dr.GetValue(4).ToString()+
									"#"+dr.GetValue(5).ToString()+
									"#"+dr.GetValue(6).ToString()+//lat
									"#"+dr.GetValue(7).ToString()+//long
									"#"+dr.GetValue(8).ToString()+//loc
									"#"+dr.GetValue(9).ToString()+//rmo
									"#"+dr.GetValue(10).ToString()+//sts
									"#"+dr.GetValue(11).ToString()+//vel
									"#"+dr.GetValue(12).ToString()+//ign
									"#"+dr.GetValue(13).ToString()+//odo
									"<BR>");
							}
						}
						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP225",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 250 - Teleeventos da Posição do Veículo
				case 250 :
					try {
						int usuarioId = 0;
						// A missing uid is null, which differs from "", and Convert.ToInt16 turns
						// null into 0; an empty uid skips the conversion, so both cases query with
						// user 0.
						if (Request["uid"]!="") usuarioId = Convert.ToInt16(Request["uid"]);
						c.AddParameter("@pUsuarioId",usuarioId);
						dr = c.ExecuteSpDataReader("webOP0250TXT");
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write
									("#"+tiraAcentos(dr.GetValue(0).ToString())+
									"#"+tiraAcentos(dr.GetValue(1).ToString())+
									"#"+dr.GetValue(2).ToString()+
									"#"+tiraAcentos(dr.GetValue(3).ToString())+
									"#"+tiraAcentos(dr.GetValue(4).ToString())+
									"#"+tiraAcentos(dr.GetValue(5).ToString())+
									"#"+dr.GetValue(6).ToString()+
									"#"+dr.GetValue(7).ToString()+
									"#"+dr.GetValue(8).ToString()+
									"#"+dr.GetValue(9).ToString()+
									"<BR>");
							}
						}
						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP250",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 260 - Teleeventos da Posição do Veículo
				case 260 :
					try {
						// @Numero is fixed at 100 for every call.
						c.AddParameter("@Numero",100);
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						dr = c.ExecuteSpDataReader("webOP0260TXT");
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write
									("#"+dr.GetValue(0).ToString()+
									"#"+tiraAcentos(dr.GetValue(1).ToString())+
									"#"+dr.GetValue(2).ToString()+
									"#"+tiraAcentos(dr.GetValue(3).ToString())+
									"#"+dr.GetValue(4).ToString()+
									"#"+dr.GetValue(5).ToString()+
									"#"+dr.GetValue(6).ToString()+
									"#"+dr.GetValue(7).ToString()+
									"#"+tiraAcentos(dr.GetValue(8).ToString())+
									"#"+dr.GetValue(9).ToString()+
									"#"+dr.GetValue(10).ToString()+
									"#"+dr.GetValue(11).ToString()+
									"#"+dr.GetValue(12).ToString()+
									"#"+dr.GetValue(13).ToString()+
									"#"+dr.GetValue(14).ToString()+
									"<BR>");
							}
						}
						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP260",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 940 - Envio de SMS
				case 940 :
					try {
							// "#10" is written before the insert runs, so a successful reply reads
							// "#10#" plus the first column returned by webOP0941TXT, or "#10#0"
							// when that returns no row.
							Response.Write("#" + "10");
							DateTime agora = System.DateTime.Now;
							
							c.AddParameter("@IdUsuario"		,Convert.ToInt16(Request["uid"]));
							c.AddParameter("@CodMsg"		,Convert.ToInt16(Request["codmsg"]));
							// The timestamp is built without zero-padding, so month 3, day 7 at
							// 9:05:02 gives "-3-7 9:5:2" after the year; the same agora value goes
							// to both procedures so both refer to the same moment.
							c.AddParameter("@DataHora"		,agora.Year+"-"+agora.Month+"-"+agora.Day+" "+agora.Hour+":"+agora.Minute+":"+agora.Second);
							c.AddParameter("@IdTerminal"	,Convert.ToInt32(Request["vid"]));
							c.AddParameter("@TextoMsg"		,Request["msg"]);
							c.AddParameter("@StsConfirmacao","");
							c.AddParameter("@Status"		,0);
							c.ExecuteSp("webOP0940TXT");
							
							// A second set of parameters, without @CodMsg, @TextoMsg and the
							// status values, is added for the lookup procedure.
							c.AddParameter("@IdUsuario"		,Convert.ToInt16(Request["uid"]));
							c.AddParameter("@DataHora"		,agora.Year+"-"+agora.Month+"-"+agora.Day+" "+agora.Hour+":"+agora.Minute+":"+agora.Second);
							c.AddParameter("@IdTerminal"	,Convert.ToInt32(Request["vid"]));
							SqlDataReader ret=c.ExecuteSpDataReader("webOP0941TXT");
							
							if (ret.Read()) {
								Response.Write("#"+ret.GetValue(0).ToString());
							}
							else {
								Response.Write("#"+ "0");
							}
							ret.Close();

					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP940",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 945 - Verifica Permissão das Funções dos Botões
				case 945 :
					try {
						c.AddParameter("@IdFuncao",Convert.ToInt32(Request["fwid"]));
						SqlDataReader vp = c.ExecuteSpDataReader("webOP0945TXT");
						// Replies "#" plus the first column of the first row, or "#-1" when there
						// is none.
						if (vp.Read()) 
							Response.Write("#"+vp.GetValue(0).ToString());
						else
							Response.Write("#"+"-1");
						vp.Close();
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP945",ex.Source,ex.Message);
					}
					break;
					#endregion

				#region 950 - Pega Teleeventos x Mensagens enviadas
				case 950 :
					break;
				#endregion

				#region 965 - Teleeventos x Mensagens enviadas
				case 965 :
					try {
						// pt-BR parsing reads dia in day/month/year order; the parsed date is
						// echoed in the server's default format ahead of the rows, and @Dia is
						// sent unpadded as year-month-day.
						DateTime d = Convert.ToDateTime(Request["dia"],new System.Globalization.CultureInfo("pt-BR",false));
						Response.Write(d.ToString());
						c.AddParameter("@Dia",d.Year+"-"+d.Month+"-"+d.Day);
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						dr = c.ExecuteSpDataReader("webOP0965TXT");
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write
									("#"+dr.GetValue(0).ToString()+
									"#"+tiraAcentos(dr.GetValue(1).ToString())+
									"#"+dr.GetValue(2).ToString()+
									"#"+tiraAcentos(dr.GetValue(3).ToString())+
									"#"+dr.GetValue(4).ToString()+
									"#"+dr.GetValue(5).ToString()+
									"#"+dr.GetValue(6).ToString()+
									"#"+dr.GetValue(7).ToString()+
									"#"+tiraAcentos(dr.GetValue(8).ToString())+
									"#"+dr.GetValue(9).ToString()+
									"#"+dr.GetValue(10).ToString()+
									"#"+dr.GetValue(11).ToString()+
									"#"+dr.GetValue(12).ToString()+
									"#"+dr.GetValue(13).ToString()+
									"#"+dr.GetValue(14).ToString()+
									"<BR>");
							}
						}
						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP965",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 970 - Teleeventos x Mensagens enviadas
				case 970 :
					try {
						// Each '|' becomes a space so date and time can travel in one query value;
						// a missing din or dif throws and leads to the error page.
						DateTime di = Convert.ToDateTime(Request["din"].Replace("|"," "),new System.Globalization.CultureInfo("pt-BR",false));
						DateTime df = Convert.ToDateTime(Request["dif"].Replace("|"," "),new System.Globalization.CultureInfo("pt-BR",false));
						//
						string myDin=di.Year+"-"+di.Month+"-"+di.Day+" "+di.Hour+":"+di.Minute+":"+di.Second;
						string myDfi=df.Year+"-"+df.Month+"-"+df.Day+" "+df.Hour+":"+df.Minute+":"+df.Second;
						
						int idTerminal = Convert.ToInt32(Request["vid"]);
						
						c.AddParameter("@IDTerminal",idTerminal);
						c.AddParameter("@Din",myDin);
						c.AddParameter("@Dfi",myDfi);
						dr = c.ExecuteSpDataReader("webOP0970TXT");
						if (dr.HasRows) {
							while (dr.Read()) {
								Response.Write
									("#"+dr.GetValue(0).ToString()+
									"#"+tiraAcentos(dr.GetValue(1).ToString())+
									"#"+dr.GetValue(2).ToString()+
									"#"+tiraAcentos(dr.GetValue(3).ToString())+
									"#"+dr.GetValue(4).ToString()+
									"#"+dr.GetValue(5).ToString()+
									"#"+dr.GetValue(6).ToString()+
									"#"+dr.GetValue(7).ToString()+
									"#"+tiraAcentos(dr.GetValue(8).ToString())+
									"#"+dr.GetValue(9).ToString()+
									"#"+dr.GetValue(10).ToString()+
									"#"+dr.GetValue(11).ToString()+
									"#"+dr.GetValue(12).ToString()+
									"#"+dr.GetValue(13).ToString()+
									"#"+dr.GetValue(14).ToString()+
									"<BR>");
							}
						}
						else {
							// With no rows, the terminal and the formatted range are written as
							// readable text instead of a '#' marker.
							Response.Write("Terminal: "+idTerminal+"<br>Inicio: "+myDin+"<br>Fim   : "+myDfi);
						}
						dr.Close();
						dr=null;
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP970",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1100 - Mudar o último selecionado
				case 1100 :
					try {
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.ExecuteSp("webOP1100TXT");
						// Operations that only write reply "#0" once the procedure returns without
						// throwing.
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1100",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1105 - Retira todas as seleções de todos os veículos
				case 1105 :
					try {
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.ExecuteSp("webOP1105TXT");
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1105",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1110 - Marca a Seleção dos Veículos
				case 1110 :
					try {
						// Unlike 1150, these ids are converted as Int32.
						c.AddParameter("@UsuarioId",Convert.ToInt32(Request["uid"]));
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.AddParameter("@Selecionado",Convert.ToInt32(Request["sl"]));
						c.ExecuteSp("webOP1110TXT");
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1110",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1150 - Grava na tabela temporária a Referência de Seleção do Veículo
				case 1150 :
					try {
						c.AddParameter("@pidRefer",Convert.ToInt16(Request["vid"]));
						c.AddParameter("@pUsuarioId",Convert.ToInt16(Request["uid"]));
						c.AddParameter("@pSelecionado",Convert.ToInt16(Request["sl"]));
						// The procedure runs through a reader that is closed at once, so any rows
						// it returns are discarded.
						c.ExecuteSpDataReader("webOP1150TXT").Close();
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1150",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1160 - Muda o grupo de monitoramento do veículo
				case 1160 :
					try {
						// Muda o grupo no [mapped_veic]
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.AddParameter("@Selecionado",Convert.ToInt32(Request["sl"]));
						c.ExecuteSp("webOP1160TXT");
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1160",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1165 - Verifica se já existe o veículo na Mapped_Grid
				case 1165 :
					try {
						// Verifica se o veículo já não está nessa tabela...
						myq = 
							"SELECT IDTerminal "+
							"FROM tVeicPosAvulsa "+
							"WHERE IDTerminal = @IDTerminal";
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						dr = c.ExecuteSqlDataReader(myq);
						// Replies "#-10" when the terminal is absent from tVeicPosAvulsa and "#10"
						// when it is present.
						if (dr.HasRows == false) {
							Response.Write("#-10");
						}
						else {
							Response.Write("#10");
						}
						dr.Close();
						dr=null;
						// Only the 1165 and 1175 branches call Disconnect, after closing their
						// reader.
						c.Disconnect();
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1165",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1170 - Marca a Seleção das Funções dos Botões
				case 1170 :
					try {
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.AddParameter("@Selecionado",Convert.ToInt32(Request["sl"]));
						c.AddParameter("@IDFunc",Convert.ToInt32(Request["idfunc"]));
						c.ExecuteSp("webOP1170TXT");
						Response.Write("#0");
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1170",ex.Source,ex.Message);
					}
					break;
				#endregion

				#region 1175 - Verifica se já existe o veículo numa Função da Web
				case 1175 :
					try {
						// Verifica se o veículo já não está nessa tabela...
						myq = 
							"SELECT IDTerminal "+
							"FROM tPermFuncoesWeb "+
							"WHERE IDTerminal = @IDTerminal "+
							"AND IDFunc = @IDFunc";
						c.AddParameter("@IDTerminal",Convert.ToInt32(Request["vid"]));
						c.AddParameter("@IDFunc",Convert.ToInt32(Request["idfunc"]));
						dr = c.ExecuteSqlDataReader(myq);
						// Same markers as 1165, here for the terminal and function pair in
						// tPermFuncoesWeb.
						if (dr.HasRows == false) {
							Response.Write("#-10");
						}
						else {
							Response.Write("#10");
						}
						dr.Close();
						dr=null;
						c.Disconnect();
					} catch (System.Exception ex) {
						desviarPaginaErro("preqtxt.aspx","OP1175",ex.Source,ex.Message);
					}
					break;
				#endregion

				default :
						// Writes an XML declaration and a dorvenex root holding one versao
						// element, taken from the Version app setting, straight to the response
						// stream in UTF-8.
						XmlTextWriter xl = new XmlTextWriter(Response.OutputStream, Encoding.UTF8);
						xl.WriteStartDocument();
						xl.WriteStartElement("dorvenex");
						xl.WriteElementString("versao", System.Configuration.ConfigurationSettings.AppSettings["Version"]);
						xl.WriteEndElement();
						xl.Close();
						xl = null;
						break;
			}

			// Limpeza de variáveis
			c = null;

			// Fim da página
			Response.End();
		}

		/// <summary>
		/// Reads the raw query string and the client address, URL-encodes every value and redirects
		/// to erroiaw.aspx, which shows and logs them; the one-argument Redirect ends the current
		/// response.
		/// </summary>
		private void desviarPaginaErro(string pagina, string rotina, string srce, string mensagem)
		{
		
			string qry = Request.ServerVariables.Get("QUERY_STRING");
			string ip	= Request.ServerVariables.Get("REMOTE_ADDR");

			Response.Redirect("erroiaw.aspx?pag="+Server.UrlEncode(pagina)+"&rot="+Server.UrlEncode(rotina)+"&src="+Server.UrlEncode(srce)+"&msg="+Server.UrlEncode(mensagem)+"&ip="+Server.UrlEncode(ip)+"&qry="+Server.UrlEncode(qry));
		}
	
		/// <summary>
		/// Replaces each listed accented vowel, ç and ñ, in either case, with its plain ASCII
		/// letter and leaves other characters unchanged, so "São João" becomes "Sao Joao"; null
		/// yields an empty string.
		/// </summary>
		private string tiraAcentos(string s) {
			if (s==null) return "";
			string s2 = "";
			s2 = s.Replace("ã","a");
			s2 = s2.Replace("Ã","A");
			s2 = s2.Replace("á","a");
			s2 = s2.Replace("Á","A");
			s2 = s2.Replace("â","a");
			s2 = s2.Replace("Â","A");
			s2 = s2.Replace("à","a");
			s2 = s2.Replace("À","A");
			s2 = s2.Replace("ä","a");
			s2 = s2.Replace("Ä","A");

			s2 = s2.Replace("é","e");
			s2 = s2.Replace("É","E");
			s2 = s2.Replace("ê","e");
			s2 = s2.Replace("Ê","E");
			s2 = s2.Replace("è","e");
			s2 = s2.Replace("È","E");
			s2 = s2.Replace("ë","e");
			s2 = s2.Replace("Ë","E");

			s2 = s2.Replace("í","i");
			s2 = s2.Replace("Í","I");
			s2 = s2.Replace("î","i");
			s2 = s2.Replace("Î","I");
			s2 = s2.Replace("ì","i");
			s2 = s2.Replace("Ì","I");
			s2 = s2.Replace("ï","i");
			s2 = s2.Replace("Ï","I");

			s2 = s2.Replace("õ","o");
			s2 = s2.Replace("Õ","O");
			s2 = s2.Replace("ó","o");
			s2 = s2.Replace("Ó","O");
			s2 = s2.Replace("ô","o");
			s2 = s2.Replace("Ô","O");
			s2 = s2.Replace("ò","o");
			s2 = s2.Replace("Ò","O");
			s2 = s2.Replace("ö","o");
			s2 = s2.Replace("Ö","O");

			s2 = s2.Replace("ú","u");
			s2 = s2.Replace("Ú","U");
			s2 = s2.Replace("û","u");
			s2 = s2.Replace("Û","U");
			s2 = s2.Replace("ù","u");
			s2 = s2.Replace("Ù","U");
			s2 = s2.Replace("ü","u");
			s2 = s2.Replace("Ü","U");

			s2 = s2.Replace("ç","c");
			s2 = s2.Replace("Ç","C");
			s2 = s2.Replace("ñ","n");
			s2 = s2.Replace("Ñ","N");
			return s2;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to the Load event before base.OnInit runs the
		/// rest of initialization.
		/// </summary>
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
