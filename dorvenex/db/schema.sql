-- dorvenex: tabelas, visões e procedimentos usados por preqtxt.aspx e prxml.aspx (SQL Server 2000)

CREATE TABLE tUsuario (IdUsuario int PRIMARY KEY, Login varchar(30) NOT NULL, Senha binary(16), Nivel int, Status int);
CREATE TABLE tFrota (IDFrota int PRIMARY KEY, Nome_Frota varchar(50), Transportadora varchar(50));
CREATE TABLE tVeiculo (IdTerminal int PRIMARY KEY, IDFrota int, Veiculo varchar(50), Placas varchar(10), AcessoWeb int DEFAULT 1, Selecionado int DEFAULT 0);
CREATE TABLE tTeleEvento (IdSequencia int PRIMARY KEY, IdTerminal int, DataHoraEm datetime, Latitude float, Longitude float,
	Localizacao varchar(100), Rumo int, StatusVeic int, Velocidade int, Ignicao int, Odometro int);
CREATE TABLE tGridVeiculos (IdTerminal int PRIMARY KEY, IdSeq_Lastcnx_ok int);
CREATE TABLE tUsuarioWebRastreador (UsuarioId int, IdTerminal int);
CREATE TABLE tVeicPosAvulsa (IDTerminal int);
CREATE TABLE tFuncoesWeb (IDFunc int PRIMARY KEY, Nome varchar(50), Permissao int);
CREATE TABLE tPermFuncoesWeb (IDTerminal int, IDFunc int);
CREATE TABLE tMensagemEnviada (IdMsg int IDENTITY(1,1), IdUsuario int, CodMsg int, DataHora datetime, IdTerminal int,
	TextoMsg varchar(160), StsConfirmacao varchar(20), Status int);
CREATE TABLE tClasses (IdClasse int PRIMARY KEY, Nome varchar(50), Visivel bit);
CREATE TABLE tRefer (IdRefer int PRIMARY KEY, Nome varchar(50), RuaAv varchar(80), Bairro varchar(50), Cidade varchar(50), UF char(2));
CREATE TABLE tReferUsuario (IdRefer int, UsuarioId int);
GO

-- Última posição boa de cada veículo, por usuário que o acompanha
CREATE VIEW vPosicaoVeiculo AS
SELECT UW.UsuarioId, F.IDFrota, F.Nome_Frota, V.IdTerminal, V.Veiculo, isnull(V.Placas, '') AS Placas,
	convert(char(10), TE.DataHoraEm, 103) + ' ' + convert(char(10), TE.DataHoraEm, 108) AS DataHoraEm,
	TE.Latitude, TE.Longitude, TE.Localizacao,
	CASE TE.Rumo WHEN 0 THEN 'Norte' WHEN 1 THEN 'Nordeste' WHEN 2 THEN 'Leste' WHEN 3 THEN 'Sudeste'
		WHEN 4 THEN 'Sul' WHEN 5 THEN 'Sudoeste' WHEN 6 THEN 'Oeste' WHEN 7 THEN 'Noroeste' WHEN 255 THEN '-' END AS Rumo,
	CASE TE.StatusVeic WHEN 0 THEN 'Desativado' WHEN 1 THEN 'Em Local Autorizado' WHEN 2 THEN 'Em Trânsito'
		WHEN 3 THEN 'Interrompido' WHEN 4 THEN 'Bloqueado' WHEN 5 THEN 'Em Manobra' WHEN 6 THEN 'Rastreado' ELSE '-' END AS Status,
	TE.Velocidade, TE.Ignicao, TE.Odometro
FROM tFrota F, tVeiculo V, tTeleEvento TE, tGridVeiculos GV, tUsuarioWebRastreador UW
WHERE F.IDFrota = V.IDFrota AND V.IdTerminal = TE.IdTerminal AND TE.IdSequencia = GV.IdSeq_Lastcnx_ok AND UW.IdTerminal = V.IdTerminal
GO

-- Teleeventos (Tipo E) e mensagens enviadas ao terminal (Tipo M)
CREATE VIEW vHistoricoVeiculo AS
SELECT TE.IdSequencia, V.Veiculo, V.IdTerminal, isnull(V.Placas, '') AS Placas, TE.DataHoraEm, TE.Latitude, TE.Longitude,
	TE.Velocidade, TE.Localizacao, TE.Rumo, TE.StatusVeic, TE.Ignicao, TE.Odometro, 'E' AS Tipo, '' AS TextoMsg
FROM tVeiculo V, tTeleEvento TE WHERE V.IdTerminal = TE.IdTerminal
UNION ALL
SELECT M.IdMsg, V.Veiculo, V.IdTerminal, isnull(V.Placas, ''), M.DataHora, NULL, NULL, NULL, '', NULL, NULL, NULL, NULL, 'M', M.TextoMsg
FROM tVeiculo V, tMensagemEnviada M WHERE V.IdTerminal = M.IdTerminal
GO

CREATE VIEW vVeiculoFrota AS
SELECT F.Transportadora, F.Nome_Frota AS Frota, V.IdTerminal AS IDTerminal, V.Veiculo AS VeiculoN, V.Placas, V.AcessoWeb, V.Selecionado
FROM tFrota F, tVeiculo V WHERE F.IDFrota = V.IDFrota
GO

CREATE PROCEDURE webOP0210TXT @UsuarioId int AS
SELECT DISTINCT IDFrota, Nome_Frota FROM vPosicaoVeiculo WHERE UsuarioId = @UsuarioId ORDER BY Nome_Frota;
GO

CREATE PROCEDURE webOP0220TXT @UsuarioId int, @IdFrota int AS
SELECT IDFrota, Nome_Frota, IdTerminal, Veiculo, Placas, DataHoraEm, Latitude, Longitude, Localizacao, Rumo, Status, Velocidade, Ignicao, Odometro
FROM vPosicaoVeiculo WHERE UsuarioId = @UsuarioId AND IDFrota = @IdFrota ORDER BY Veiculo;
GO

CREATE PROCEDURE webOP0250TXT @pUsuarioId int AS
SELECT Nome_Frota, Veiculo, IdTerminal, Placas, Localizacao, Status, Latitude, Longitude, DataHoraEm, Velocidade
FROM vPosicaoVeiculo WHERE UsuarioId = @pUsuarioId ORDER BY Nome_Frota, Veiculo;
GO

CREATE PROCEDURE webOP0260TXT @Numero int, @IDTerminal int AS
SELECT * FROM vHistoricoVeiculo H WHERE Tipo = 'E' AND IdTerminal = @IDTerminal
	AND (SELECT COUNT(*) FROM tTeleEvento T WHERE T.IdTerminal = H.IdTerminal AND T.IdSequencia > H.IdSequencia) < @Numero
ORDER BY IdSequencia DESC;
GO

CREATE PROCEDURE webOP0965TXT @Dia datetime, @IDTerminal int AS
SELECT * FROM vHistoricoVeiculo WHERE IdTerminal = @IDTerminal AND convert(char(10), DataHoraEm, 103) = convert(char(10), @Dia, 103)
ORDER BY DataHoraEm;
GO

CREATE PROCEDURE webOP0970TXT @IDTerminal int, @Din datetime, @Dfi datetime AS
SELECT * FROM vHistoricoVeiculo WHERE IdTerminal = @IDTerminal AND DataHoraEm BETWEEN @Din AND @Dfi ORDER BY DataHoraEm;
GO

CREATE PROCEDURE webOP0940TXT @IdUsuario int, @CodMsg int, @DataHora datetime, @IdTerminal int, @TextoMsg varchar(160),
	@StsConfirmacao varchar(20), @Status int AS
INSERT INTO tMensagemEnviada (IdUsuario, CodMsg, DataHora, IdTerminal, TextoMsg, StsConfirmacao, Status)
VALUES (@IdUsuario, @CodMsg, @DataHora, @IdTerminal, @TextoMsg, @StsConfirmacao, @Status);
GO

CREATE PROCEDURE webOP0941TXT @IdUsuario int, @DataHora datetime, @IdTerminal int AS
SELECT MAX(IdMsg) FROM tMensagemEnviada WHERE IdUsuario = @IdUsuario AND DataHora = @DataHora AND IdTerminal = @IdTerminal;
GO

CREATE PROCEDURE webOP0945TXT @IdFuncao int AS
SELECT Permissao FROM tFuncoesWeb WHERE IDFunc = @IdFuncao;
GO

CREATE PROCEDURE webOP1100TXT @IDTerminal int AS
UPDATE tVeiculo SET Selecionado = 1 WHERE IdTerminal = @IDTerminal;
GO

CREATE PROCEDURE webOP1105TXT @IDTerminal int AS
UPDATE tVeiculo SET Selecionado = 0;
GO

CREATE PROCEDURE webOP1110TXT @UsuarioId int, @IDTerminal int, @Selecionado int AS
DELETE FROM tUsuarioWebRastreador WHERE UsuarioId = @UsuarioId AND IdTerminal = @IDTerminal;
INSERT INTO tUsuarioWebRastreador (UsuarioId, IdTerminal) SELECT @UsuarioId, @IDTerminal WHERE @Selecionado = 1;
GO

CREATE PROCEDURE webOP1150TXT @pidRefer int, @pUsuarioId int, @pSelecionado int AS
DELETE FROM tReferUsuario WHERE IdRefer = @pidRefer AND UsuarioId = @pUsuarioId;
INSERT INTO tReferUsuario (IdRefer, UsuarioId) SELECT @pidRefer, @pUsuarioId WHERE @pSelecionado = 1;
GO

CREATE PROCEDURE webOP1160TXT @IDTerminal int, @Selecionado int AS
DELETE FROM tVeicPosAvulsa WHERE IDTerminal = @IDTerminal;
INSERT INTO tVeicPosAvulsa (IDTerminal) SELECT @IDTerminal WHERE @Selecionado = 1;
GO

CREATE PROCEDURE webOP1170TXT @IDTerminal int, @Selecionado int, @IDFunc int AS
DELETE FROM tPermFuncoesWeb WHERE IDTerminal = @IDTerminal AND IDFunc = @IDFunc;
INSERT INTO tPermFuncoesWeb (IDTerminal, IDFunc) SELECT @IDTerminal, @IDFunc WHERE @Selecionado = 1;
GO

-- Listas do prxml.aspx: Criterio é procurado no nome e nas placas do veículo
CREATE PROCEDURE webOP1100XML @IDTerminal int, @Criterio varchar(50) AS
SELECT Transportadora, Frota, IDTerminal, VeiculoN, Placas, AcessoWeb, Selecionado AS Status FROM vVeiculoFrota
WHERE VeiculoN LIKE '%' + @Criterio + '%' OR Placas LIKE '%' + @Criterio + '%' OR IDTerminal = @IDTerminal ORDER BY VeiculoN;
GO

CREATE PROCEDURE webOP1105XML @UsuarioId int, @Criterio varchar(50) AS
SELECT Transportadora, Frota, IDTerminal, VeiculoN, Placas,
	CASE WHEN EXISTS (SELECT * FROM tUsuarioWebRastreador U WHERE U.IdTerminal = vVeiculoFrota.IDTerminal AND U.UsuarioId = @UsuarioId) THEN 1 ELSE 0 END AS Permissao
FROM vVeiculoFrota WHERE VeiculoN LIKE '%' + @Criterio + '%' OR Placas LIKE '%' + @Criterio + '%' ORDER BY VeiculoN;
GO

CREATE PROCEDURE webOP1125XML AS
SELECT IDFrota, Nome_Frota AS FrotaN FROM tFrota ORDER BY Nome_Frota;
GO

CREATE PROCEDURE webOP1130XML @IDFrota int AS
SELECT IdTerminal, Placas FROM tVeiculo WHERE IDFrota = @IDFrota ORDER BY Placas;
GO

CREATE PROCEDURE webOP1160XML @Criterio varchar(50) AS
SELECT Transportadora, Frota, IDTerminal, VeiculoN, Placas,
	CASE WHEN EXISTS (SELECT * FROM tVeicPosAvulsa P WHERE P.IDTerminal = vVeiculoFrota.IDTerminal) THEN 1 ELSE 0 END AS Permissao
FROM vVeiculoFrota WHERE VeiculoN LIKE '%' + @Criterio + '%' OR Placas LIKE '%' + @Criterio + '%' ORDER BY VeiculoN;
GO

CREATE PROCEDURE webOP1170XML @IDFunc int, @Criterio varchar(50) AS
SELECT Transportadora, Frota, IDTerminal, VeiculoN, Placas,
	CASE WHEN EXISTS (SELECT * FROM tPermFuncoesWeb P WHERE P.IDTerminal = vVeiculoFrota.IDTerminal AND P.IDFunc = @IDFunc) THEN 1 ELSE 0 END AS Permissao
FROM vVeiculoFrota WHERE VeiculoN LIKE '%' + @Criterio + '%' OR Placas LIKE '%' + @Criterio + '%' ORDER BY VeiculoN;
GO
