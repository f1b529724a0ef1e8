#!/usr/bin/env bash
# Testes do dorvenex pelo HTTP, contra o programa iniciado como o README o inicia (start.sh), com os
# dados pequenos de tests/dados.sql. Termina com a linha "N passed, N failed".
cd "$(dirname "$0")/.."
P=http://127.0.0.1:8088
passou=0; falhou=0
confere() { # nome, texto obtido, padrão esperado (grep -E, o texto todo numa linha)
	if printf '%s' "$2" | tr '\n' ' ' | grep -qE -- "$3"; then passou=$((passou+1))
	else falhou=$((falhou+1)); printf 'FALHOU: %s\n  obtido: %s\n  esperado: %s\n' "$1" "$2" "$3"; fi
}
jar=$(mktemp) # a sessão: as operações com uid valem só para o usuário que entrou
txt() { curl -s -b $jar -c $jar "$P/preqtxt.aspx?$1"; }
xml() { curl -s -b $jar -c $jar "$P/prxml.aspx?$1"; }
desvio() { curl -s -b $jar -o /dev/null -w '%{redirect_url}' "$P/$1"; }
bash start.sh tests/dados.sql || exit 1
xml 'op=110&us=ana&sn=senha' >/dev/null

# Versão, erros
versao=$(sed -n 's/.*key="Version" value="\([^"]*\)".*/\1/p' dorvenex/src/Web.config)
confere "Versao.aspx mostra a versão" "$(curl -s $P/Versao.aspx)" "lblNumVersao\">\[ $versao \]<"
confere "preqtxt sem op" "$(txt)" "<dorvenex><versao>$versao</versao></dorvenex>$"
confere "prxml sem op" "$(xml)" "<controle><versao>$versao</versao></controle>$"
marca="a&b \"t$$\""
confere "erroiaw codifica os campos" "$(curl -s -G $P/erroiaw.aspx --data-urlencode "pag=$marca" -d rot=R1 -d src=S1)" \
	"lblPagina\">a&amp;b &quot;t$$&quot;<.*lblRotina\">R1<.*lblSource\">S1<.*lblMensagem\">\[Vazio\]<"
confere "erroiaw grava o log do dia" "$(tail -1 dorvenex/src/errorLog/$(date +%d%m%Y).log)" $'\t'"$marca"$'\t\\[Vazio\\]\t\\[Vazio\\]\t\\[Vazio\\]'
confere "preqtxt desvia o erro" "$(desvio 'preqtxt.aspx?op=970&vid=100&din=xx&dif=yy')" "erroiaw.aspx\?pag=preqtxt.aspx&rot=OP970&"
confere "prxml desvia o erro" "$(desvio 'prxml.aspx?op=110')" "erroiaw.aspx\?pag=prxml.aspx&rot=OP110&"

# preqtxt: consultas
linha220="#10#Frota Sul#100#Caminhão 1#ABC1234#03/12/2026 09:05:07  #-23.6#-46.7#Osasco#Leste#Em Trânsito#60#1#1012<BR>"
confere "210 frotas do usuário" "$(txt 'op=210&uid=1')" "^#10#Frota Sul#<BR>$"
confere "210 usuário sem frota" "$(jar=$jar.davi; xml 'op=110&us=davi&sn=senha' >/dev/null; txt 'op=210&uid=4')" "^#-10$"
confere "uid fora da sessão desvia" "$(jar=/dev/null desvio 'preqtxt.aspx?op=1110&uid=1&vid=200&sl=1'; desvio 'preqtxt.aspx?op=210&uid=4'; desvio 'prxml.aspx?op=1150&uid=4&sl=T'; txt 'op=210&uid=1')" \
	"erroiaw.aspx\?pag=preqtxt.aspx&rot=OP1110&.*erroiaw.aspx\?pag=preqtxt.aspx&rot=OP210&.*erroiaw.aspx\?pag=prxml.aspx&rot=OP1150&.*#10#Frota Sul#<BR>$"
confere "220 veículos da frota" "$(txt 'op=220&uid=1&fid=10')" "^$linha220#10#Frota Sul#101#Caminhão 2#DEF5678#.*#Niteroi#Sul#Rastreado#40#1#500<BR>$"
confere "225 todos os veículos" "$(txt 'op=225')" "^$linha220.*#Niterói#Sul#Rastreado#40#1#500<BR>$"
confere "225 filtrado" "$(txt 'op=225&fid=10&vid=100')" "^$linha220$"
confere "250 posições" "$(txt 'op=250&uid=1')" "^#Frota Sul#Caminhao 1#100#ABC1234#Osasco#Em Transito#-23.6#-46.7#03/12/2026 09:05:07  #60<BR>#Frota Sul#Caminhao 2#101#.*<BR>$"
confere "260 últimos teleeventos" "$(txt 'op=260&vid=100')" "^#5#Caminhao 1#100#ABC1234#2026-12-05 07:00:00#[^<]*<BR>#2#Caminhao 1#100#ABC1234#2026-12-03 09:05:07#-23.6#-46.7#60#Osasco#2#2#1#1012#E#<BR>#1#[^<]*#Sao Paulo#[^<]*<BR>$"
confere "945 permissão" "$(txt 'op=945&fwid=5')" "^#1$"
confere "945 função desconhecida" "$(txt 'op=945&fwid=7')" "^#-1$"
confere "965 dia" "$(txt 'op=965&vid=100&dia=03/12/2026')" "#1#Caminhao 1#100#ABC1234#2026-12-03 08:00:00#[^<]*#E#<BR>#2#[^<]*<BR>$"
confere "970 período" "$(txt 'op=970&vid=100&din=03/12/2026|08:00:00&dif=03/12/2026|09:05:07')" "^#1#Caminhao 1#100#ABC1234#2026-12-03 08:00:00#[^<]*<BR>#2#[^<]*<BR>$"
confere "970 sem evento" "$(txt 'op=970&vid=100&din=01/01/2020|00:00:00&dif=02/01/2020|00:00:00')" "^Terminal: 100<br>Inicio: 2020-1-1 0:0:0<br>Fim   : 2020-1-2 0:0:0$"

# preqtxt: gravações, vistas pelas operações que as leem
confere "940 grava a mensagem" "$(txt 'op=940&uid=1&codmsg=3&vid=100&msg=Pare%20agora')" "^#10#[0-9]+$"
confere "940 visto em 965" "$(txt "op=965&vid=100&dia=$(date +%d/%m/%Y)")" "#Caminhao 1#100#ABC1234#$(date +%Y-%m-%d) [0-9:]+#########M#Pare agora<BR>$"
confere "940 visto em 970" "$(txt "op=970&vid=100&din=$(date +%d/%m/%Y)|00:00:00&dif=$(date +%d/%m/%Y)|23:59:59")" "#M#Pare agora<BR>$"
txt 'op=1110&uid=1&vid=200&sl=1' >/dev/null
confere "1110 visto em 210" "$(txt 'op=210&uid=1')" "^#20#Frota Norte#<BR>#10#Frota Sul#<BR>$"
confere "1110 visto em 220" "$(txt 'op=220&uid=1&fid=20')" "^#20#Frota Norte#200#Carreta 1#GHI9012#04/12/2026 11:00:00  #-3.7#-38.5#Fortaleza#-#-#0#0#70<BR>$"
confere "1110 visto em 250" "$(txt 'op=250&uid=1')" "#Frota Norte#Carreta 1#200#"
confere "1110 visto em prxml 1105" "$(xml 'op=1105&uid=1&ct=')" "<IDTerminal>100</IDTerminal>.*<Permissao>1</Permissao>.*<IDTerminal>200</IDTerminal><VeiculoN>Carreta 1</VeiculoN><Placas>GHI9012</Placas><Permissao>1</Permissao>"
confere "1110 desmarca" "$(txt 'op=1110&uid=1&vid=200&sl=0'; txt 'op=210&uid=1')" "^#0#10#Frota Sul#<BR>$"
confere "1100 marca o selecionado" "$(txt 'op=1100&vid=101'; xml 'op=1100&vid=0&ct=DEF')" "^#0.*<IDTerminal>101</IDTerminal>.*<Status>1</Status>"
confere "1105 retira as seleções" "$(txt 'op=1105&vid=101'; xml 'op=1100&vid=0&ct=DEF')" "^#0.*<Status>0</Status>"
confere "1160 antes" "$(txt 'op=1165&vid=100')" "^#-10$"
confere "1160 visto em 1165" "$(txt 'op=1160&vid=100&sl=1'; txt 'op=1165&vid=100')" "^#0#10$"
confere "1160 visto em prxml 1160" "$(xml 'op=1160&ct=')" "<IDTerminal>100</IDTerminal>.*<Permissao>1</Permissao>.*<IDTerminal>101</IDTerminal>.*<Permissao>0</Permissao>"
confere "1170 antes" "$(txt 'op=1175&vid=100&idfunc=5')" "^#-10$"
confere "1170 visto em 1175" "$(txt 'op=1170&vid=100&sl=1&idfunc=5'; txt 'op=1175&vid=100&idfunc=5')" "^#0#10$"
confere "1170 visto em prxml 1170" "$(xml 'op=1170&idfunc=5&ct=')" "<IDTerminal>100</IDTerminal>.*<Permissao>1</Permissao>.*<IDTerminal>101</IDTerminal>.*<Permissao>0</Permissao>"

# prxml
confere "110 usuário válido" "$(xml 'op=110&us=ana&sn=senha')" "<IdCliente>1</IdCliente>"
confere "110 login inexistente" "$(xml 'op=110&us=zeca&sn=senha')" "<IdCliente>-10</IdCliente>"
confere "110 login inativo" "$(xml 'op=110&us=carla&sn=senha')" "<IdCliente>-10</IdCliente>"
confere "110 senha errada" "$(xml 'op=110&us=ana&sn=errada')" "<IdCliente>-20</IdCliente>"
confere "110 outro nível" "$(xml 'op=110&us=bruno&sn=senha')" "<IdCliente>-30</IdCliente>"
confere "1100 lista" "$(xml 'op=1100&vid=0&ct=Cam')" "<Transportadora>Transportes Ágil</Transportadora><Frota>Frota Sul</Frota><IDTerminal>100</IDTerminal><VeiculoN>Caminhão 1</VeiculoN><Placas>ABC1234</Placas><AcessoWeb>1</AcessoWeb><Status>0</Status></Veiculo><Veiculo>.*<IDTerminal>101</IDTerminal>"
confere "1100 sem veículo" "$(xml 'op=1100&vid=1&ct=zzz')" "<NoValue><NoValue>0: vid=1 ct=zzz</NoValue></NoValue>$"
confere "1125 frotas" "$(xml 'op=1125')" "<Frotas><Frota><IDFrota>20</IDFrota><FrotaN>Frota Norte</FrotaN></Frota><Frota><IDFrota>10</IDFrota>"
confere "1130 veículos da frota" "$(xml 'op=1130&fid=10')" "<Frota><IDTerminal>100</IDTerminal><Placas>ABC1234</Placas><IDTerminal>101</IDTerminal><Placas>DEF5678</Placas></Frota>$"
confere "1140 classes visíveis" "$(xml 'op=1140')" "<Classes><Classe><IdClasse>2</IdClasse><Nome>Cliente</Nome></Classe><Classe><IdClasse>1</IdClasse><Nome>Posto</Nome></Classe></Classes>$"
confere "1150 T" "$(xml 'op=1150&uid=1&sl=T')" "<IdRefer>1</IdRefer>.*<HabilRefer>1</HabilRefer>.*<IdRefer>2</IdRefer><Nome>Cliente X</Nome><RuaAv /><Bairro>Vila</Bairro><Cidade>Campinas</Cidade><UF>SP</UF><HabilRefer>0</HabilRefer>"
confere "1150 A" "$(xml 'op=1150&uid=1&sl=A')" "<Referencia><Referer><IdRefer>1</IdRefer><Nome>Base</Nome><RuaAv>Rua A</RuaAv><Bairro>Centro</Bairro><Cidade>Santos</Cidade><UF>SP</UF><HabilRefer>1</HabilRefer></Referer></Referencia>$"
confere "1150 as que faltam" "$(xml 'op=1150&uid=1&sl=N')" "<Referencia><Referer><IdRefer>2</IdRefer><Nome>Cliente X</Nome><RuaAv /><Bairro>Vila</Bairro><Cidade>Campinas</Cidade><UF>SP</UF><HabilRefer>0</HabilRefer></Referer></Referencia>$"
confere "preqtxt 1150 visto em prxml 1150" "$(txt 'op=1150&vid=2&uid=1&sl=1'; xml 'op=1150&uid=1&sl=N')" "^#0.*<NoValue>0</NoValue>"
confere "1170 sem veículo" "$(xml 'op=1170&idfunc=5&ct=zzz')" "<Erro><NoValue>0</NoValue></Erro>$"

# diaglogin.aspx e a página inicial
: > $jar # sem a sessão da operação 110
entra() {
	local pag=$(curl -s -b $jar -c $jar $P/diaglogin.aspx)
	curl -s -b $jar -c $jar -L --data-urlencode "__VIEWSTATE=$(echo "$pag" | sed -n 's/.*id="__VIEWSTATE" value="\([^"]*\)".*/\1/p')" \
		--data-urlencode "__EVENTVALIDATION=$(echo "$pag" | sed -n 's/.*id="__EVENTVALIDATION" value="\([^"]*\)".*/\1/p')" \
		-d "txtLogin=$1" -d "txtSenha=$2" -d btnEntrar=Entrar $P/diaglogin.aspx
}
confere "sem sessão vai ao login" "$(curl -s -b $jar -c $jar -o /dev/null -w '%{redirect_url}' $P/)" "/diaglogin.aspx$"
confere "senha errada fica no login" "$(entra ana errada)" "lblMensagem\">Senha incorreta.<"
confere "login chega ao início" "$(entra ana senha)" "lblTitulo\">dorvenex - Rastreamento de Veículos<.*lblUsuarioBarra\">ana<.*lblDataBarra\">$(date +%d/%m/%Y)<"
confere "Sair encerra a sessão" "$(curl -s -b $jar -c $jar $P/diaglogin.aspx >/dev/null; curl -s -b $jar -c $jar -o /dev/null -w '%{redirect_url}' $P/default.aspx)" "/diaglogin.aspx$"
rm -f $jar $jar.davi

# PersistDataLayer: o exemplo
confere "exemplo do PersistDataLayer" "$(mono PersistDataLayer/exemplo/bin/Debug/net48/Exemplo.exe 'Data Source=127.0.0.1,14330;User ID=exemplo;Password=exemplo')" \
	'^<tExemplo Id="1" Nome="Veiculo 1" Ativo="1" Preco="10.25" Peso="1.5" Data="2026-12-01 09:05:07" /> <tExemplo Id="2" Nome="Veiculo 2" Ativo="0" Preco="20.5" Peso="3" Data="2026-12-02 09:05:07" /> <tExemplo Id="1" Nome="Veiculo 1" /> Id 2$'

# Um comando que falha no banco chega à página de erro
sqlite3 .run/dorvenex.db "ALTER TABLE tClasses RENAME TO tClassesX"
confere "erro do banco desvia" "$(desvio 'prxml.aspx?op=1140')" "erroiaw.aspx\?pag=prxml.aspx&rot=OP1140&.*no\+such\+table"

bash start.sh stop
echo "$passou passed, $falhou failed"
[ $falhou -eq 0 ]
