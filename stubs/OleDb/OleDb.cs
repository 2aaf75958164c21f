// Stand-in for System.Data.OleDb, whose providers (Microsoft.Jet.OLEDB.4.0, OraOLEDB.Oracle) run on
// Windows only. It holds only the types and members that src/ADODB.cs calls and hands the work on to
// real engines: an Access database is a SQLite file (Microsoft.Data.Sqlite), an Excel workbook is read
// with ExcelDataReader into an in-memory SQLite database, and the Oracle server is a PostgreSQL server
// reached with Npgsql (stubs/oracle-server.sh installs and starts it).
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;
using Microsoft.Data.Sqlite;
using Npgsql;

namespace System.Data.OleDb
{
    /// <summary>
    /// Has only seven members, numbered 0 to 6 in the order listed. In System.Data.OleDb the
    /// members carry the OLE DB type codes instead, so an OleDbType cast to or from a number does
    /// not match the real enum.
    /// </summary>
    public enum OleDbType
    {
        Binary, Boolean, DBTimeStamp, Double, Integer, VarBinary, VarChar
    }

    public static class OleDbSchemaGuid
    {
        /// <summary>
        /// Is a new random Guid on each run of the process. System.Data.OleDb uses a fixed schema
        /// identifier, so a value saved from one run will not equal this one in another run.
        /// </summary>
        public static readonly Guid Tables = Guid.NewGuid();
    }

    public class OleDbConnection
    {
        #region 成员变量
        private string m_strConnectionString = "";
        private DbConnection m_conInner = null;
        private OleDbTransaction m_objTrans = null;
        #endregion

        static OleDbConnection()
        {
            // A StoredProcedure command runs a PostgreSQL function as SELECT * FROM name(...), whose
            // result row fills the Output and InputOutput parameters.
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            // ExcelDataReader reads the text of an .xls workbook in its Windows code page.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #region 属性设置
        public string ConnectionString
        {
            get { return m_strConnectionString; }
            // Accepts a new string even while the connection is open, and the open session keeps
            // its old settings. System.Data.OleDb throws InvalidOperationException when the
            // connection string is changed on an open connection.
            set { m_strConnectionString = value ?? ""; }
        }

        public ConnectionState State
        {
            get { return (m_conInner != null && m_conInner.State == ConnectionState.Open) ? ConnectionState.Open : ConnectionState.Closed; }
        }

        internal DbConnection InnerConnection
        {
            get { return m_conInner; }
        }

        // The transaction begun on the current session, until it is committed or rolled back.
        internal OleDbTransaction PendingTransaction
        {
            get { return m_objTrans != null && m_objTrans.AppliesTo(m_conInner) ? m_objTrans : null; }
        }
        #endregion

        #region 连接函数
        public void Open()
        {
            if (State == ConnectionState.Open)
            {
                throw new InvalidOperationException("The connection is already open.");
            }
            // A session that the server dropped is let go before a new one opens.
            Close();
            if (m_strConnectionString == "")
            {
                throw new InvalidOperationException("No connection string was given.");
            }

            DbConnectionStringBuilder bldKeys = new DbConnectionStringBuilder();
            bldKeys.ConnectionString = m_strConnectionString;
            string strProvider = GetKey(bldKeys, "Provider");
            string strSource = GetKey(bldKeys, "Data Source");
            DbConnection conInner;
            if (strProvider.Equals("Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase))
            {
                if (GetKey(bldKeys, "Extended Properties").IndexOf("Excel", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    conInner = OpenWorkbook(strSource);
                }
                else
                {
                    // Jet opens only an existing database file; User ID and the passwords are not checked.
                    if (!File.Exists(strSource))
                    {
                        throw new FileNotFoundException("Could not find file '" + strSource + "'.", strSource);
                    }
                    SqliteConnectionStringBuilder bldSqlite = new SqliteConnectionStringBuilder();
                    bldSqlite.DataSource = strSource;
                    bldSqlite.Mode = SqliteOpenMode.ReadWrite;
                    bldSqlite.Pooling = false;
                    conInner = OpenSqlite(bldSqlite.ToString());
                }
            }
            else if (strProvider.Equals("OraOLEDB.Oracle", StringComparison.OrdinalIgnoreCase))
            {
                // Data Source names the server as Oracle's easy connect does: host[:port]/database.
                string[] strParts = strSource.Split('/');
                string[] strHost = strParts[0].Split(':');
                NpgsqlConnectionStringBuilder bldServer = new NpgsqlConnectionStringBuilder();
                bldServer.Host = strHost[0];
                if (strHost.Length > 1)
                {
                    bldServer.Port = int.Parse(strHost[1], CultureInfo.InvariantCulture);
                }
                if (strParts.Length > 1)
                {
                    bldServer.Database = strParts[1];
                }
                bldServer.Username = GetKey(bldKeys, "User ID");
                bldServer.Password = GetKey(bldKeys, "Password");
                conInner = new NpgsqlConnection(bldServer.ToString());
                try
                {
                    conInner.Open();
                }
                catch
                {
                    conInner.Dispose();
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("The '" + strProvider + "' provider is not available to this stand-in.");
            }
            m_conInner = conInner;
        }

        public void Close()
        {
            if (m_conInner != null)
            {
                m_conInner.Dispose();
                m_conInner = null;
            }
        }

        public OleDbTransaction BeginTransaction()
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("A transaction needs an open connection.");
            }
            m_objTrans = new OleDbTransaction(m_conInner.BeginTransaction());
            return m_objTrans;
        }

        // Lists the user's own tables (no system tables) of the type that the fourth restriction
        // names, such as TABLE; p_guidSchema is always OleDbSchemaGuid.Tables here.
        public DataTable GetOleDbSchemaTable(Guid p_guidSchema, object[] p_objRestrictions)
        {
            if (State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The schema needs an open connection.");
            }

            DbCommand cmdList = m_conInner.CreateCommand();
            if (m_conInner is SqliteConnection)
            {
                cmdList.CommandText = "SELECT name AS TABLE_NAME FROM sqlite_master WHERE upper(type) = @type AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name";
            }
            else
            {
                cmdList.CommandText = "SELECT table_name AS \"TABLE_NAME\" FROM information_schema.tables WHERE table_schema = current_schema() AND table_type = CASE WHEN @type = 'TABLE' THEN 'BASE TABLE' ELSE @type END ORDER BY table_name";
            }
            DbParameter parType = cmdList.CreateParameter();
            parType.ParameterName = "type";
            parType.Value = Convert.ToString(p_objRestrictions[3]).ToUpperInvariant();
            cmdList.Parameters.Add(parType);

            // The table has a single TABLE_NAME column. The real provider's Tables schema also has
            // catalog, schema, type and other columns, so code that reads those columns finds
            // nothing here.
            DataTable dtTables = new DataTable("Tables");
            using (DbDataReader dtrTables = cmdList.ExecuteReader())
            {
                dtTables.Load(dtrTables);
            }
            return dtTables;
        }
        #endregion

        #region 辅助函数
        private static string GetKey(DbConnectionStringBuilder p_bldKeys, string p_strKey)
        {
            object objValue;
            return p_bldKeys.TryGetValue(p_strKey, out objValue) ? Convert.ToString(objValue) : "";
        }

        // Access reads a date literal such as CDATE('...') in the current culture; SQLite has no
        // CDATE of its own.
        private static SqliteConnection OpenSqlite(string p_strConnect)
        {
            SqliteConnection conSqlite = new SqliteConnection(p_strConnect);
            conSqlite.Open();
            conSqlite.CreateFunction("CDATE", (string p_strDate) => DateTime.Parse(p_strDate, CultureInfo.CurrentCulture));
            return conSqlite;
        }

        // Copies every sheet of the workbook into an in-memory database, as Jet shows it with
        // HDR=No;IMEX=1: a table named like Sheet1$ with columns F1, F2, ..., where a column that
        // mixes numbers with other values is read as text.
        private static SqliteConnection OpenWorkbook(string p_strFile)
        {
            SqliteConnection conSheets = OpenSqlite("Data Source=:memory:");
            try
            {
                using (FileStream stmFile = File.OpenRead(p_strFile))
                using (IExcelDataReader xlsReader = ExcelReaderFactory.CreateReader(stmFile))
                {
                    do
                    {
                        int iColumns = Math.Max(1, xlsReader.FieldCount);
                        List<object[]> lstRows = new List<object[]>();
                        while (xlsReader.Read())
                        {
                            object[] objRow = new object[iColumns];
                            for (int i = 0; i < xlsReader.FieldCount; i++)
                            {
                                objRow[i] = xlsReader.GetValue(i);
                            }
                            lstRows.Add(objRow);
                        }
                        CopySheet(conSheets, xlsReader.Name + "$", iColumns, lstRows);
                    } while (xlsReader.NextResult());
                }
            }
            catch
            {
                conSheets.Dispose();
                throw;
            }
            return conSheets;
        }

        private static void CopySheet(SqliteConnection p_conSheets, string p_strTable, int p_iColumns, List<object[]> p_lstRows)
        {
            string strTable = "\"" + p_strTable.Replace("\"", "\"\"") + "\"";
            bool[] bText = new bool[p_iColumns];
            string strColumns = "";
            string strValues = "";
            for (int i = 0; i < p_iColumns; i++)
            {
                foreach (object[] objRow in p_lstRows)
                {
                    bText[i] |= objRow[i] != null && !(objRow[i] is double);
                }
                strColumns += (i > 0 ? ", " : "") + "F" + (i + 1) + (bText[i] ? " TEXT" : " REAL");
                strValues += (i > 0 ? ", " : "") + "@p" + i;
            }

            SqliteCommand cmdSheet = p_conSheets.CreateCommand();
            cmdSheet.CommandText = "CREATE TABLE " + strTable + " (" + strColumns + ")";
            cmdSheet.ExecuteNonQuery();
            cmdSheet.CommandText = "INSERT INTO " + strTable + " VALUES (" + strValues + ")";
            foreach (object[] objRow in p_lstRows)
            {
                cmdSheet.Parameters.Clear();
                for (int i = 0; i < p_iColumns; i++)
                {
                    object objValue = (bText[i] && objRow[i] != null) ? Convert.ToString(objRow[i], CultureInfo.CurrentCulture) : objRow[i];
                    cmdSheet.Parameters.AddWithValue("@p" + i, objValue ?? DBNull.Value);
                }
                cmdSheet.ExecuteNonQuery();
            }
        }
        #endregion
    }

    public class OleDbTransaction
    {
        private DbTransaction m_trnInner;
        private bool m_bFinished = false;

        internal OleDbTransaction(DbTransaction p_trnInner)
        {
            m_trnInner = p_trnInner;
        }

        // A transaction that was committed or rolled back, even when that failed (PostgreSQL ends a
        // transaction whose COMMIT fails), or whose connection was closed, no longer applies to a
        // command on that connection.
        internal bool AppliesTo(DbConnection p_conInner)
        {
            return !m_bFinished && m_trnInner.Connection == p_conInner;
        }

        internal DbTransaction InnerTransaction
        {
            get { return m_trnInner; }
        }

        public void Commit()
        {
            try
            {
                m_trnInner.Commit();
            }
            finally
            {
                m_bFinished = true;
            }
        }

        public void Rollback()
        {
            try
            {
                m_trnInner.Rollback();
            }
            finally
            {
                m_bFinished = true;
            }
        }
    }

    public class OleDbParameter
    {
        #region 成员变量
        private string m_strName;
        private OleDbType m_eumType;
        private int m_iSize = 0;
        private ParameterDirection m_eumDirection = ParameterDirection.Input;
        private object m_objValue = null;
        #endregion

        public OleDbParameter(string p_strName, OleDbType p_eumType)
        {
            m_strName = p_strName;
            m_eumType = p_eumType;
        }

        public OleDbParameter(string p_strName, OleDbType p_eumType, int p_iSize) : this(p_strName, p_eumType)
        {
            m_iSize = p_iSize;
        }

        #region 属性设置
        public string ParameterName
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        // The engines take a parameter's type from its value, so OleDbType and Size are kept only.
        public OleDbType OleDbType
        {
            get { return m_eumType; }
            set { m_eumType = value; }
        }

        public int Size
        {
            get { return m_iSize; }
            set { m_iSize = value; }
        }

        public ParameterDirection Direction
        {
            get { return m_eumDirection; }
            set { m_eumDirection = value; }
        }

        public object Value
        {
            get { return m_objValue; }
            set { m_objValue = value; }
        }
        #endregion
    }

    public class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> m_lstParameters = new List<OleDbParameter>();

        public int Count
        {
            get { return m_lstParameters.Count; }
        }

        public OleDbParameter this[int p_iIndex]
        {
            get { return m_lstParameters[p_iIndex]; }
        }

        public OleDbParameter this[string p_strName]
        {
            get
            {
                int iIndex = IndexOf(p_strName);
                if (iIndex < 0)
                {
                    throw new IndexOutOfRangeException("No parameter is named '" + p_strName + "'.");
                }
                return m_lstParameters[iIndex];
            }
        }

        public OleDbParameter Add(OleDbParameter p_objParam)
        {
            m_lstParameters.Add(p_objParam);
            return p_objParam;
        }

        public void Clear()
        {
            m_lstParameters.Clear();
        }

        public bool Contains(string p_strName)
        {
            return IndexOf(p_strName) >= 0;
        }

        private int IndexOf(string p_strName)
        {
            return m_lstParameters.FindIndex(p => string.Equals(p.ParameterName, p_strName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class OleDbCommand
    {
        #region 成员变量
        private OleDbConnection m_conConnection = null;
        private string m_strCommandText = "";
        private CommandType m_eumCommandType = CommandType.Text;
        private OleDbTransaction m_objTrans = null;
        private readonly OleDbParameterCollection m_colParameters = new OleDbParameterCollection();
        #endregion

        #region 属性设置
        public OleDbConnection Connection
        {
            get { return m_conConnection; }
            set { m_conConnection = value; }
        }

        public string CommandText
        {
            get { return m_strCommandText; }
            set { m_strCommandText = value; }
        }

        public CommandType CommandType
        {
            get { return m_eumCommandType; }
            set { m_eumCommandType = value; }
        }

        public OleDbTransaction Transaction
        {
            get { return m_objTrans; }
            set { m_objTrans = value; }
        }

        public OleDbParameterCollection Parameters
        {
            get { return m_colParameters; }
        }
        #endregion

        #region 执行函数
        // The engines prepare each statement when it runs, so nothing is done ahead of it.
        public void Prepare()
        {
        }

        public int ExecuteNonQuery()
        {
            using (DbCommand cmdInner = CreateInnerCommand())
            {
                int iCount = cmdInner.ExecuteNonQuery();
                for (int i = 0; i < m_colParameters.Count; i++)
                {
                    if (m_colParameters[i].Direction != ParameterDirection.Input)
                    {
                        m_colParameters[i].Value = cmdInner.Parameters[i].Value;
                    }
                }
                return iCount;
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(CreateInnerCommand().ExecuteReader());
        }

        // Builds the engine's command on the connection's current session. A text command binds its
        // parameters by name (:a1 ...); a stored procedure binds them by position, as OleDb does.
        internal DbCommand CreateInnerCommand()
        {
            if (m_conConnection == null || m_conConnection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The command needs an open connection.");
            }

            DbConnection conInner = m_conConnection.InnerConnection;
            OleDbTransaction objPending = m_conConnection.PendingTransaction;
            // As in OleDb, a command on a connection with a pending transaction must carry it.
            if (objPending != null && m_objTrans != objPending)
            {
                throw new InvalidOperationException("The command requires the transaction that is pending on its connection.");
            }
            DbCommand cmdInner = conInner.CreateCommand();
            cmdInner.CommandText = m_strCommandText;
            cmdInner.CommandType = m_eumCommandType;
            if (objPending != null)
            {
                cmdInner.Transaction = objPending.InnerTransaction;
            }
            for (int i = 0; i < m_colParameters.Count; i++)
            {
                OleDbParameter objParam = m_colParameters[i];
                DbParameter parInner = cmdInner.CreateParameter();
                if (m_eumCommandType == CommandType.Text)
                {
                    parInner.ParameterName = objParam.ParameterName;
                }
                // SQLite takes input parameters only.
                if (objParam.Direction != ParameterDirection.Input)
                {
                    parInner.Direction = objParam.Direction;
                }
                parInner.Value = objParam.Value ?? DBNull.Value;
                cmdInner.Parameters.Add(parInner);
            }
            return cmdInner;
        }
        #endregion
    }

    public class OleDbDataReader
    {
        private readonly DbDataReader m_dtrInner;

        internal OleDbDataReader(DbDataReader p_dtrInner)
        {
            m_dtrInner = p_dtrInner;
        }

        public int FieldCount
        {
            get { return m_dtrInner.FieldCount; }
        }

        public object this[string p_strName]
        {
            get { return m_dtrInner[p_strName]; }
        }

        public bool Read()
        {
            return m_dtrInner.Read();
        }

        public string GetName(int p_iIndex)
        {
            return m_dtrInner.GetName(p_iIndex);
        }

        public void Close()
        {
            m_dtrInner.Dispose();
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand m_cmdSelect = new OleDbCommand();

        public OleDbDataAdapter(string p_strSelect, OleDbConnection p_conConnection)
        {
            m_cmdSelect.CommandText = p_strSelect;
            m_cmdSelect.Connection = p_conConnection;
        }

        public OleDbCommand SelectCommand
        {
            get { return m_cmdSelect; }
        }

        // Opens a closed connection for the fill and closes it again, as OleDb does.
        public int Fill(DataTable p_dtTable)
        {
            OleDbConnection conFill = m_cmdSelect.Connection;
            if (conFill == null)
            {
                throw new InvalidOperationException("Fill needs a connection.");
            }
            bool bOpened = conFill.State != ConnectionState.Open;
            if (bOpened)
            {
                conFill.Open();
            }
            try
            {
                using (DbCommand cmdInner = m_cmdSelect.CreateInnerCommand())
                using (DbDataReader dtrInner = cmdInner.ExecuteReader())
                {
                    p_dtTable.Load(dtrInner);
                }
                // Counts every row in the table, including rows it held before the fill. The real
                // DbDataAdapter.Fill returns only the rows it added or refreshed, so the two
                // differ when p_dtTable is not empty.
                return p_dtTable.Rows.Count;
            }
            finally
            {
                if (bOpened)
                {
                    conFill.Close();
                }
            }
        }

        /// <summary>
        /// Does nothing. The real adapter is a Component, whose Dispose releases it and raises its
        /// Disposed event.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
