/*
 * Wraps SQL Server access through ADO.NET: callers queue parameters with AddParameter or
 * AddParamForQuery, then run a text command or stored procedure with an Execute method, which
 * turns each queued Parameter into a SqlParameter, empties the queue and executes. The queue is
 * shared instance state, so parameters belong to whichever parameter-taking Execute call comes
 * next. ExecuteSql and ExecuteSp close their connection before returning. The data-reader methods
 * hand closing to the reader, and the XML-reader methods leave the connection open. Output and
 * return values of ExecuteSp are read afterwards with GetParameterValue.
 */
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;
using System.IO;

namespace PersistDataLayer
{
    /// <summary>
    /// Portable type codes that AddParameter maps to SqlDbType; any value outside this list falls
    /// back to VarChar there.
    /// </summary>
    public enum ssenumSqlDataTypes
    {
        ssSDT_Bit = 0,
        ssSDT_DateTime = 1,
        ssSDT_Decimal = 2,
        ssSDT_Integer = 3,
        ssSDT_Money = 4,
        ssSDT_String = 5,
        ssSDT_TinyInt = 6
    }

    /// <summary>
    /// Mapped one-to-one onto ParameterDirection by AddParameter; an unlisted value leaves the
    /// direction at Input.
    /// </summary>
    public enum ssenumSqlPdirection
    {
        ssSPD_Input = 0,
        ssSPD_Output = 1,
        ssSPD_InputOutput = 2,
        ssSPD_ReturnValue = 3
    }

    public class DataLayer
    {
        private string m_sConnectionString = "";
        /// <summary>
        /// Queue of Parameter objects waiting for the next parameter-taking Execute call. It is
        /// cleared before the connection opens, so it is empty afterwards even if Open or execution
        /// throws.
        /// </summary>
        private System.Collections.ArrayList m_oParmList = new System.Collections.ArrayList();
        /// <summary>
        /// Holds the connection most recently created by Connect; every Execute call replaces it,
        /// so the public Disconnect only reaches the latest one.
        /// </summary>
        private SqlConnection oCn = null;
        /// <summary>
        /// Stays null until an ExecuteSp call completes; it is only replaced after a successful
        /// ExecuteNonQuery.
        /// </summary>
        private SqlParameterCollection m_oSpParmList = null;

        public DataLayer()
        {
            // The setting is read once here; Connect reads it again only if the string later
            // becomes null.
            m_sConnectionString = ConfigurationSettings.AppSettings["ConnectionString"];
        }

        public DataLayer(string sConnectionString)
        {
            m_sConnectionString = sConnectionString;
        }

        // Set and Get connection string
        public string ConnectionString
        {
            get
            {
                return m_sConnectionString;
            }
            set
            {
                m_sConnectionString = value;
            }
        }

        /// <summary>
        /// Runs text SQL without the parameter queue: anything already queued stays in m_oParmList
        /// for the next parameter-taking call. The connection is closed in finally even when
        /// execution throws.
        /// </summary>
        public void ExecuteSql(string sSql)
        {
            SqlCommand oCmd = new SqlCommand();
            oCn = Connect();
            oCmd.CommandText = sSql;
            oCmd.Connection = oCn;
            oCmd.CommandType = System.Data.CommandType.Text;
            oCn.Open();
            try
            {
                oCmd.ExecuteNonQuery();
            }
            finally
            {
                Disconnect(oCn);
            }
        }

        /// <summary>
        /// The reader owns the connection through CommandBehavior.CloseConnection, so the caller
        /// must close or dispose the reader to release it.
        /// </summary>
        public SqlDataReader ExecuteSqlDataReader(string sSql)
        {
            SqlCommand oCmd = new SqlCommand();
            SqlParameter oP = null;
            SqlDataReader oReader = null;
            Parameter oSp = null;
            System.Collections.IEnumerator myEnumerator = m_oParmList.GetEnumerator();
            oCn = Connect();
            oCmd.Connection = oCn;
            oCmd.CommandText = sSql;
            oCmd.CommandType = System.Data.CommandType.Text;
            while (myEnumerator.MoveNext())
            {
                oSp = (Parameter)myEnumerator.Current;
                oP = ConvertParameterToSqlParameter(oSp);
                oCmd.Parameters.Add(oP);
                oSp = null;
            }
            // QueryParameter initialization
            m_oParmList.Clear();
            oCn.Open();
            oReader = oCmd.ExecuteReader(CommandBehavior.CloseConnection);
            return (oReader);
        }

        /// <summary>
        /// Uses neither the parameter queue nor CloseConnection; the connection stays open after
        /// return and is closed only by the caller, for example through Disconnect() while oCn
        /// still refers to it.
        /// </summary>
        public XmlReader ExecuteSqlXmlReader(string sSql)
        {
            SqlCommand oCmd = new SqlCommand();
            XmlReader oReader = null;
            oCn = Connect();
            oCmd.Connection = oCn;
            oCmd.CommandText = sSql;
            oCmd.CommandType = System.Data.CommandType.Text;
            oCn.Open();
            oReader = oCmd.ExecuteXmlReader();
            return (oReader);
        }

        /// <summary>
        /// Output and return parameters are read back after the call through m_oSpParmList; if
        /// execution throws, that field keeps the previous call's collection.
        /// </summary>
        public void ExecuteSp(string sProcName)
        {
            SqlCommand oCmd = new SqlCommand();
            SqlParameter oP = null;
            Parameter oSp = null;
            System.Collections.IEnumerator myEnumerator = m_oParmList.GetEnumerator();
            oCn = Connect();
            oCmd.CommandText = sProcName;
            oCmd.Connection = oCn;
            oCmd.CommandType = CommandType.StoredProcedure;
            while (myEnumerator.MoveNext())
            {
                oSp = (Parameter)myEnumerator.Current;
                oP = ConvertParameterToSqlParameter(oSp);
                oCmd.Parameters.Add(oP);
                oSp = null;
            }
            // Store Procedure init
            m_oParmList.Clear();
            oCn.Open();
            try
            {
                oCmd.ExecuteNonQuery();
                // Kept so that output and return values can be read with GetParameterValue
                m_oSpParmList = oCmd.Parameters;
            }
            finally
            {
                Disconnect(oCn);
            }
        }

        /// <summary>
        /// Value of an output, input-output or return-value parameter of the last ExecuteSp.
        /// </summary>
        public object GetParameterValue(string sParameterName)
        {
            // Throws if no ExecuteSp has completed yet, because the collection is still null, and
            // the indexer throws for a name not in the collection.
            return m_oSpParmList[sParameterName].Value;
        }

        /// <summary>
        /// Unlike ExecuteSp, the parameter collection is not kept, so GetParameterValue does not
        /// see this call's output values.
        /// </summary>
        public SqlDataReader ExecuteSpDataReader(string sProcName)
        {
            SqlCommand oCmd = new SqlCommand();
            SqlParameter oP = null;
            SqlDataReader oReader = null;
            Parameter oSp = null;
            System.Collections.IEnumerator myEnumerator = m_oParmList.GetEnumerator();
            oCn = Connect();
            oCmd.CommandText = sProcName;
            oCmd.Connection = oCn;
            oCmd.CommandType = CommandType.StoredProcedure;
            while (myEnumerator.MoveNext())
            {
                oSp = (Parameter)myEnumerator.Current;
                oP = ConvertParameterToSqlParameter(oSp);
                oCmd.Parameters.Add(oP);
                oSp = null;
            }
            // Store Procedure init
            m_oParmList.Clear();
            oCn.Open();
            oReader = oCmd.ExecuteReader(CommandBehavior.CloseConnection);
            return (oReader);
        }


        /// <summary>
        /// The queue is consumed as in the other stored-procedure methods, but the connection is
        /// left open after the XmlReader is returned.
        /// </summary>
        public XmlReader ExecuteSpXmlReader(string sProcName)
        {
            SqlCommand oCmd = new SqlCommand();
            SqlParameter oP = null;
            XmlReader oReader = null;
            Parameter oSp = null;
            System.Collections.IEnumerator myEnumerator = m_oParmList.GetEnumerator();
            oCn = Connect();
            oCmd.CommandText = sProcName;
            oCmd.Connection = oCn;
            oCmd.CommandType = CommandType.StoredProcedure;
            while (myEnumerator.MoveNext())
            {
                oSp = (Parameter)myEnumerator.Current;
                oP = ConvertParameterToSqlParameter(oSp);
                oCmd.Parameters.Add(oP);
                oSp = null;
            }
            // Store Procedure init
            m_oParmList.Clear();
            oCn.Open();
            oReader = oCmd.ExecuteXmlReader();
            return (oReader);
        }

        public void AddParameter(string sParameterName, ssenumSqlDataTypes lDataType, ssenumSqlPdirection lPdirection, int iSize, string sValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            switch (lPdirection)
            {
                case ssenumSqlPdirection.ssSPD_Input:
                    lD = System.Data.ParameterDirection.Input;
                    break;
                case ssenumSqlPdirection.ssSPD_Output:
                    lD = System.Data.ParameterDirection.Output;
                    break;
                case ssenumSqlPdirection.ssSPD_InputOutput:
                    lD = System.Data.ParameterDirection.InputOutput;
                    break;
                case ssenumSqlPdirection.ssSPD_ReturnValue:
                    lD = System.Data.ParameterDirection.ReturnValue;
                    break;
            }
            switch (lDataType)
            {
                case ssenumSqlDataTypes.ssSDT_String:
                    lP = System.Data.SqlDbType.VarChar;
                    break;
                case ssenumSqlDataTypes.ssSDT_Integer:
                    lP = System.Data.SqlDbType.Int;
                    break;
                case ssenumSqlDataTypes.ssSDT_DateTime:
                    lP = System.Data.SqlDbType.DateTime;
                    break;
                case ssenumSqlDataTypes.ssSDT_Bit:
                    lP = System.Data.SqlDbType.Bit;
                    break;
                case ssenumSqlDataTypes.ssSDT_Decimal:
                    lP = System.Data.SqlDbType.Decimal;
                    break;
                case ssenumSqlDataTypes.ssSDT_Money:
                    lP = System.Data.SqlDbType.Money;
                    break;
                case ssenumSqlDataTypes.ssSDT_TinyInt:
                    lP = System.Data.SqlDbType.TinyInt;
                    break;
                default:
                    lP = System.Data.SqlDbType.VarChar;
                    break;
            }
            oP = new Parameter(sParameterName, lP, lD, iSize, sValue);
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// The double becomes text through ToString() in the current culture and goes as Float with
        /// size 8.
        /// </summary>
        public void AddParameter(string sParameterName, double fValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.Float;
            oP = new Parameter(sParameterName, lP, lD, 8, fValue.ToString());
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// Size comes from the value, so "abc" becomes VarChar of size 3 and an empty string gives
        /// size 0; a null value throws at sValue.Length.
        /// </summary>
        public void AddParameter(string sParameterName, string sValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.VarChar;
            oP = new Parameter(sParameterName, lP, lD, sValue.Length, sValue);
            m_oParmList.Add(oP);
        }
        /// <summary>
        /// Queued as BigInt of size 8, with the number held as its decimal text.
        /// </summary>
        public void AddParameter(string sParameterName, long Value)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.BigInt;
            oP = new Parameter(sParameterName, lP, lD, 8, Value.ToString());
            m_oParmList.Add(oP);
        }

        public void AddParameter(string sParameterName, System.DateTime dValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.DateTime;
            // The date is held as text with its milliseconds, in a form that parses back in any
            // culture.
            oP = new Parameter(sParameterName, lP, lD, 8, dValue.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// bool.ToString() yields "True" or "False", which ConvertParameterToSqlParameter turns
        /// back into a bool because the type is Bit.
        /// </summary>
        public void AddParameter(string sParameterName, bool bValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.Bit;
            oP = new Parameter(sParameterName, lP, lD, 1, bValue.ToString());
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// Queued as Decimal with a fixed size of 20 and the value as text in the current culture's
        /// format.
        /// </summary>
        public void AddParameter(string sParameterName, decimal dValue)
        {
            SqlDbType lP;
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            lP = SqlDbType.Decimal;
            oP = new Parameter(sParameterName, lP, lD, 20, dValue.ToString());
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// Everything is sent as VarChar through the three-argument Parameter constructor. For
        /// example, 42 becomes "42" with size 2. A null oValue throws at ToString().
        /// </summary>
        public void AddParamForQuery(string sParameterName, object oValue)
        {
            ParameterDirection lD = ParameterDirection.Input;
            Parameter oP = null;
            oP = new Parameter(sParameterName, lD, oValue.ToString());
            m_oParmList.Add(oP);
        }

        /// <summary>
        /// Bit is the only type converted from text here; every other type gets the string value.
        /// Convert.ToBoolean accepts "True" or "False" in any case, so a Bit value of "1" given to
        /// the general AddParameter throws FormatException.
        /// </summary>
        private SqlParameter ConvertParameterToSqlParameter(Parameter oP)
        {
            SqlParameter oParm = new SqlParameter(oP.ParameterName, oP.DataType, oP.Size);
            if (oP.DataType == System.Data.SqlDbType.Bit)
                oParm.Value = System.Convert.ToBoolean(oP.Value);
            else
                oParm.Value = oP.Value;

            oParm.Direction = oP.Direction;
            return (oParm);

        }

        /// <summary>
        /// Each call creates the file anew, so it keeps only the last line written; any exception
        /// is swallowed and reported as false.
        /// </summary>
        private bool DebugLog(string texto)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(@"C:\Devuser\LogMeu.txt"))
                {
                    w.WriteLine(System.DateTime.Now + " [" + texto + "]");
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new, unopened connection and also stores it in oCn; the callers open it
        /// themselves. The configuration fallback applies only when the string is null, not when it
        /// is empty.
        /// </summary>
        public SqlConnection Connect()
        {
            if (m_sConnectionString == null)
                oCn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            else
                oCn = new SqlConnection(m_sConnectionString);

            return oCn;
        }

        /// <summary>
        /// Closes the connection passed in, not necessarily the one in oCn.
        /// </summary>
        private void Disconnect(SqlConnection oConnection)
        {
            oConnection.Close();
        }

        public void Disconnect()
        {
            // Throws if oCn is null, for example when this is called twice in a row.
            oCn.Close();
            oCn = null;
        }
    }

    /// <summary>
    /// Plain holder for a queued parameter; Value is always text and is converted only when the
    /// SqlParameter is built.
    /// </summary>
    public class Parameter
    {
        public SqlDbType DataType;
        public ParameterDirection Direction;
        public string ParameterName;
        public int Size;
        public string Value;

        public Parameter(string sParameterName, SqlDbType lDataType, ParameterDirection lPdirection, int iSize, string sValue)
        {
            ParameterName = sParameterName;
            DataType = lDataType;
            Size = iSize;
            Value = sValue;
            Direction = lPdirection;
        }
        /// <summary>
        /// The value is text, so it goes as VarChar of its own length, as in AddParameter(string, string).
        /// </summary>
        public Parameter(string sParameterName, ParameterDirection lPdirection, string sValue)
        {
            ParameterName = sParameterName;
            DataType = SqlDbType.VarChar;
            Size = sValue.Length;
            Value = sValue;
            Direction = lPdirection;
        }
    }
}
