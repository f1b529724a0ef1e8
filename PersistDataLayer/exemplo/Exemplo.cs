/*
 * Creates a table and two stored procedures through ExecuteSql and inserts two rows by calling
 * exemploGrava with typed parameters. It then reads the rows back as XML through both XML reader
 * calls, and once more through a data reader with a query parameter. Nothing is dropped at the
 * end.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using PersistDataLayer;

namespace PersistDataLayer.Exemplo
{
    /// <summary>
    /// Example of the DataLayer calls that no page uses: DataLayer(string), ExecuteSql,
    /// the enum, double, DateTime, bool and decimal AddParameter overloads, ExecuteSpXmlReader,
    /// ExecuteSqlXmlReader and AddParamForQuery. Usage: Exemplo.exe "connection string"
    /// </summary>
    public class Exemplo
    {
        public static void Main(string[] args)
        {
            DataLayer oDl = new DataLayer(args[0]);
            oDl.ExecuteSql("CREATE TABLE tExemplo (Id int, Nome varchar(30), Ativo bit, Preco decimal(10,2), Peso float, Data datetime)");
            oDl.ExecuteSql("CREATE PROCEDURE exemploGrava @Id int, @Nome varchar(30), @Ativo bit, @Preco decimal(10,2), @Peso float, @Data datetime AS " +
                "INSERT INTO tExemplo VALUES (@Id, @Nome, @Ativo, @Preco, @Peso, @Data)");
            oDl.ExecuteSql("CREATE PROCEDURE exemploLista @Id int AS SELECT Id, Nome, Ativo, Preco, Peso, Data FROM tExemplo WHERE Id >= @Id ORDER BY Id FOR XML AUTO");

            // Two passes give the rows with Id 1 and 2. Ativo is true only for the first, Preco is
            // 10.25 then 20.50, Peso is 1.5 then 3.0, and the day of month equals i.
            for (int i = 1; i <= 2; i++)
            {
                oDl.AddParameter("@Id", ssenumSqlDataTypes.ssSDT_Integer, ssenumSqlPdirection.ssSPD_Input, 4, i.ToString());
                oDl.AddParameter("@Nome", ssenumSqlDataTypes.ssSDT_String, ssenumSqlPdirection.ssSPD_Input, 30, "Veiculo " + i);
                oDl.AddParameter("@Ativo", i == 1);
                oDl.AddParameter("@Preco", 10.25m * i);
                oDl.AddParameter("@Peso", 1.5 * i);
                oDl.AddParameter("@Data", new DateTime(2026, 12, i, 9, 5, 7));
                oDl.ExecuteSp("exemploGrava");
            }

            // With Id 1, exemploLista returns both rows, ordered by Id.
            oDl.AddParameter("@Id", 1L);
            Escreve(oDl.ExecuteSpXmlReader("exemploLista"));
            // Only the row with Id 1 has Ativo set, so one element is printed.
            Escreve(oDl.ExecuteSqlXmlReader("SELECT Id, Nome FROM tExemplo WHERE Ativo = 1 FOR XML AUTO"));

            oDl.AddParamForQuery("@Nome", "Veiculo 2");
            SqlDataReader oDr = oDl.ExecuteSqlDataReader("SELECT Id FROM tExemplo WHERE Nome = @Nome");
            while (oDr.Read())
                Console.WriteLine("Id " + oDr.GetValue(0));
            oDr.Close();
        }

        private static void Escreve(XmlReader oReader)
        {
            // The first Read moves onto the first element. ReadOuterXml returns it and moves on to
            // the next sibling, so the loop prints one element per row until the reader leaves the
            // Interactive state.
            oReader.Read();
            while (oReader.ReadState == ReadState.Interactive)
                Console.WriteLine(oReader.ReadOuterXml());
            oReader.Close();
        }
    }
}
