/*
 * Wraps OLE DB access to Oracle, Access and Excel sources behind two classes. CAdoConnection owns
 * one OleDbConnection, builds its connection string from the stored database type, runs non-query
 * SQL and stored procedures through a shared command with a parameter collection, and tracks one
 * transaction. It also turns values into SQL literal text. CDataSet borrows that same connection
 * object and runs queries through its own command and a forward-only reader, stepping rows with
 * Next and reading fields by name. Both classes catch exceptions, report success as a bool or -1,
 * and leave the message in ErrorInfo; the execute paths reconnect and retry on lost-connection
 * errors.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;

namespace DrabeNix.ADODB
{
    /// <summary>
    /// Selects the connection-string branch in Connect and the literal format in FormatString and
    /// FormatDateTime. SQLServer has no branch in Connect.
    /// </summary>
    public enum DataBaseType
    {
        Oracle, SQLServer, Access, Excel
    }

    /// <summary>
    /// Queries run through this class's own command and reader, but over the OleDbConnection owned
    /// by a CAdoConnection, so the connection must be assigned before Open is called.
    /// </summary>
    public class CDataSet
    {
        //数据集基类
        //支持单步执行SQL语句与存储过程
        //支持获取字段的名字和值
        //支持光标移动

        #region 成员变量
        protected OleDbConnection m_conDBConnection = null;
        /// <summary>
        /// Reader for the current result. It is replaced on each Open and only closed by Close, so
        /// it stays non-null after closing and after a failed read.
        /// </summary>
        protected OleDbDataReader m_dtrReader = null;
        /// <summary>
        /// Separate from the CAdoConnection's command, so parameters added through
        /// AddCommandParameter on the connection are not sent by Open here.
        /// </summary>
        protected OleDbCommand m_cmdCommand = null;
        /// <summary>
        /// Source of the connection, the transaction and the retry count. CheckConnection needs
        /// both this and m_conDBConnection to be set.
        /// </summary>
        protected CAdoConnection m_cAdoCon = null;
        #endregion
        #region 属性设置

        /// <summary>
        /// Setting this also refreshes m_conDBConnection from the new CAdoConnection. Setting null
        /// leaves the old connection field in place, yet CheckConnection still fails because
        /// m_cAdoCon is null.
        /// </summary>
        public CAdoConnection Connection
        {
            get
            {
                return m_cAdoCon;
            }
            set
            {
                m_cAdoCon = value;
                try
                {
                    if (m_cAdoCon != null)
                    {
                        // GetConnection hands back the connection object itself, so a later
                        // Connect on the CAdoConnection, which reopens that same object, is seen
                        // here too.
                        m_conDBConnection = m_cAdoCon.GetConnection();
                    }
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    return;
                }
            }

        }

        public string SQL
        {
            get
            {
                return m_strSql;
            }
            set
            {
                m_strSql = value;
            }
        }
        #endregion

        #region 基本信息

        protected string m_strSql = "";
        protected string m_strError = "";

        public string ErrorInfo
        {
            get
            {
                return m_strError;
            }
        }

        /// <summary>
        /// Starts true, so EOF reads as "no rows" until an Open succeeds and reads a first row.
        /// </summary>
        protected bool m_bEOF = true;

        public bool EOF
        {
            get
            {
                return m_bEOF;
            }
        }

        /// <summary>
        /// Returns -1 when no reader exists: the null dereference is caught, and its message is
        /// stored in ErrorInfo.
        /// </summary>
        public int FieldCount
        {
            get
            {
                int iCount = -1;
                try
                {
                    iCount = m_dtrReader.FieldCount;
                    m_strError = "";
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    return iCount;
                }
                return iCount;
            }
        }
        #endregion

        #region 构造函数
        //构造函数
        public CDataSet()
        {
            if (m_cmdCommand == null)
            {
                m_cmdCommand = new OleDbCommand();
            }
        }
       
        /// <summary>
        /// Chains to the default constructor first, so m_cmdCommand exists before the connection is
        /// taken.
        /// </summary>
        public CDataSet(CAdoConnection p_adoCon) : this()
        {
            m_cAdoCon = p_adoCon;
            if (p_adoCon != null)
            {
                try
                {
                    m_conDBConnection = p_adoCon.GetConnection();
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    return;
                }
            }

        }
        #endregion

        #region 辅助函数
        /// <summary>
        /// Rejects null or empty names before the reader indexer is used, and sets its own message.
        /// The other lookup errors come from the reader.
        /// </summary>
        private bool CheckField(string p_strField)
        {
            if (p_strField == "" || p_strField == null)
            {
                m_strError = "无效的字段。";
                return false;
            }

            return true;
        }

        private bool CheckReader()
        {
            return (m_dtrReader != null);

        }

        private bool CheckConnection()
        {
            // Both references are checked because the Connection setter can clear m_cAdoCon while
            // m_conDBConnection keeps its old value.
            return (m_cAdoCon != null && m_conDBConnection != null);
        }

        #endregion

        #region 基本使用函数
        //使用连接对象成员变量绑定ODBC中的SQL语句。Open对象并移动记录集到第一条记录
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Open()
        {
            if (!CheckConnection())
            {
                m_strError = "CAdoConnection实例为空";
                return false;
            }

            // Opens the connection on demand with the parameters last stored in the
            // CAdoConnection. A connection that is connecting or broken also counts as not
            // connected and gets reconnected.
            if (!m_cAdoCon.IsConnected())
            {
                if (!m_cAdoCon.Connect())
                {
                    m_strError = "数据库连接失败";
                    return false;
                }
            }
            // The earlier reader is closed before the command runs again, because an
            // OleDbConnection allows only one open reader at a time.
            Close();

            m_cmdCommand.Connection = m_conDBConnection;
            m_cmdCommand.CommandText = m_strSql;
            m_cmdCommand.CommandType = CommandType.Text;
            // The transaction is read at each Open, so a query started inside BeginTrans sees that
            // transaction's uncommitted changes.
            if (m_cAdoCon.IsInTrans)
            {
                m_cmdCommand.Transaction = m_cAdoCon.Transaction;
            }

            // bRetry forces at least one attempt even when RetryNumber is negative. With the
            // default of 2, the attempts run with counts 2, 1 and 0: the first two failures
            // reconnect, and the third returns false, for at most 3 executions.
            bool bRetry = true;
            short iRetryNum = m_cAdoCon.RetryNumber;
            while (bRetry || iRetryNum >= 0)
            {
                bRetry = false;
                try
                {
                    m_strError = "";
                    m_cmdCommand.Prepare();
                    m_dtrReader = m_cmdCommand.ExecuteReader();
                    break;
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    // Only lost-connection errors are retried: the two listed Oracle codes, or a
                    // connection that is no longer open. Any other error, such as bad SQL, returns
                    // false at once.
                    if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!m_cAdoCon.IsConnected()))
                    {
                        if (iRetryNum > 0)
                        {
                            // The result of Connect is ignored; a failed reconnect just leads to
                            // the next attempt failing. Connect closes the connection first, which
                            // also clears the CAdoConnection's stored transaction.
                            m_cAdoCon.Connect();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    // Runs after a success, a retry or a return alike, so the count drops once per
                    // attempt.
                    iRetryNum--;
                }
            }

            // An empty error means the loop ended on a break. The first row is read here, so after
            // Open the reader already points at row one and EOF tells whether one exists.
            if (m_strError == "")
            {
                m_bEOF = !m_dtrReader.Read();
                return true;
            }
            return false;


        }
        //执行p_strSQL并将全部结果填充到p_result中
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Open(string p_strSQL,ref DataTable p_result)
        {
            // Does not require an open connection: the adapter opens a closed connection for the
            // fill and closes it again. m_strError is left unchanged on success.
            OleDbDataAdapter MyAdapter = new OleDbDataAdapter(p_strSQL, m_conDBConnection);
            // CheckConnection is tested first so that a missing CAdoConnection skips the
            // transaction step instead of throwing.
            if (CheckConnection() && m_cAdoCon.IsInTrans)
            {
                MyAdapter.SelectCommand.Transaction = m_cAdoCon.Transaction;
            }
            // The caller's reference is replaced before Fill runs, so on failure it holds the new
            // table, not the one passed in.
            p_result = new DataTable();
            try
            {
                MyAdapter.Fill(p_result);
            }
            catch (Exception e)
            {
                m_strError = e.Message;
                return false;
            }
            finally
            {
                MyAdapter.Dispose();
                MyAdapter = null;
            }
            return true;
        }
        //使用p_strSql绑定ODBC中的SQL语句。Open对象并移动记录集到第一条记录
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Open(string p_strSql)
        {
            // The statement is stored, so the SQL property returns it afterward and a later Open()
            // reruns it.
            m_strSql = p_strSql;
            if (Open())
            {
                return true;
            }
            return false;
        }

        //使用p_strProcedureName绑定ODBC中的存储过程。Open对象并移动记录集到第一条记录
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool OpenStoreProcdure(string p_strProcedureName)
        {
            if (!CheckConnection())
            {
                m_strError = "CAdoConnection实例为空";
                return false;
            }

            if (!m_cAdoCon.IsConnected())
            {
                if (!m_cAdoCon.Connect())
                {
                    m_strError = "数据库连接失败";
                    return false;
                }
            }

            // The reader is closed as in Open. m_strSql is not touched, so the SQL property keeps
            // the last query text.
            Close();

            m_cmdCommand.Connection = m_conDBConnection;
            m_cmdCommand.CommandText = p_strProcedureName;
            m_cmdCommand.CommandType = CommandType.StoredProcedure;

            if (m_cAdoCon.IsInTrans)
            {
                m_cmdCommand.Transaction = m_cAdoCon.Transaction;
            }

            bool bRetry = true;
            short iRetryNum = m_cAdoCon.RetryNumber;
            while (bRetry || iRetryNum >= 0)
            {
                bRetry = false;
                try
                {
                    m_strError = "";
                    // Unlike Open, there is no Prepare, and the first Read happens inside the try.
                    // A read error therefore goes through the same retry test as an execute error.
                    m_dtrReader = m_cmdCommand.ExecuteReader();
                    m_bEOF = !m_dtrReader.Read();
                    break;
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!m_cAdoCon.IsConnected()))
                    {

                        if (iRetryNum > 0)
                        {
                            m_cAdoCon.Connect();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    iRetryNum--;
                }
            }
            // True only when the last attempt cleared the error and reached the break.
            return m_strError == "";
        }
        //关闭数据集
        public void Close()
        {

            // Closes only the reader. The connection belongs to the CAdoConnection and stays open.
            if (m_dtrReader != null)
            {
                try
                {
                    m_dtrReader.Close();
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    return;
                }
            }

        }
        //数据集下移一条记录，返回EOF
        public bool Next()
        {
            // With no reader, false is returned, which a loop on the return value would take as
            // "more rows". Check ErrorInfo or EOF in that case.
            if (!CheckReader())
            {
                m_strError = "Reader对象为空";
                return false;
            }

            try
            {
                // Returns EOF, not the Read result: false means a row is now current. A typical
                // loop is while (!ds.EOF) { read fields; ds.Next(); }.
                m_bEOF = !m_dtrReader.Read();
                return m_bEOF;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                m_bEOF = true;
                return m_bEOF;
            }
        }
        #endregion

        #region 数据获取函数
        //通过字段名称得到字段值,字段值被转换为String类型
        //返回值：成功返回true，p_strFieldValue为字段的值。失败返回false并获得具体错误信息，p_strFieldValue为NULL
        public bool GetFieldValeByName(string p_strFieldName, out string p_strFieldValue)
        {
            // Each getter returns false without setting ErrorInfo when no reader exists, so
            // ErrorInfo may still hold an earlier message. Reading after EOF or after Close makes
            // the indexer throw, which is caught and stored.
            p_strFieldValue = null;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                // A DBNull field becomes an empty string through Convert.ToString, so null and
                // empty text look the same here.
                p_strFieldValue = Convert.ToString(m_dtrReader[p_strFieldName]);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过字段名称得到字段值,字段值被转换为int类型
        //返回值：成功返回true，p_iFieldValue为字段的值。失败返回false并获得具体错误信息，p_iFieldValue为0
        public bool GetFieldValeByName(string p_strFieldName, out int p_iFieldValue)
        {
            p_iFieldValue = 0;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                // A DBNull field makes Convert.ToInt32 throw, so this returns false with the cast
                // message, not 0 with success. The same holds for the double, DateTime and bool
                // overloads.
                p_iFieldValue = Convert.ToInt32(m_dtrReader[p_strFieldName]);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过字段名称得到字段值,字段值被转换为double类型
        //返回值：成功返回true，p_dFieldValue为字段的值。失败返回false并获得具体错误信息，p_dFieldValue为0.0
        public bool GetFieldValeByName(string p_strFieldName, out double p_dFieldValue)
        {
            p_dFieldValue = 0.0;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                p_dFieldValue = Convert.ToDouble(m_dtrReader[p_strFieldName]);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }


        //通过字段名称得到字段值,字段值被转换为DateTime类型
        //返回值：成功返回true，p_dtFieldValue为字段的值。失败返回false并获得具体错误信息，p_dtFieldValue为DateTime.Today
        public bool GetFieldValeByName(string p_strFieldName, out DateTime p_dtFieldValue)
        {
            // On failure the caller gets today's date at midnight, not DateTime.MinValue.
            p_dtFieldValue = DateTime.Today;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                p_dtFieldValue = Convert.ToDateTime(m_dtrReader[p_strFieldName]);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过字段名称得到字段值,字段值类型为bool
        //返回值：成功返回true，p_bFieldValue为字段的值。失败返回false并获得具体错误信息，p_bFieldValue为false
        public bool GetFieldValeByName(string p_strFieldName, out bool p_bFieldValue)
        {
            p_bFieldValue = false;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                p_bFieldValue = Convert.ToBoolean(m_dtrReader[p_strFieldName]);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过字段名称得到字段值,字段值被转换为Object指针类型
        //返回值：成功返回true，p_objFieldValue为字段的值。失败返回false并获得具体错误信息，p_objFieldValue为null
        public bool GetFieldValeByName(string p_strFieldName, out object p_objFieldValue)
        {
            p_objFieldValue = null;
            if (!CheckReader())
            {
                return false;
            }

            if (!CheckField(p_strFieldName))
            {
                return false;
            }

            try
            {
                // No conversion is made, so a null field comes back as DBNull.Value with a true
                // result.
                p_objFieldValue = m_dtrReader[p_strFieldName];
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }
        //通过Index得到字段名字
        //返回值：成功返回字段名，失败返回空字符串
        public string GetFieldName(int p_Index)
        {
            if (!CheckReader())
            {
                m_strError = "Reader对象为空";
                return "";
            }

            // Out-of-range indexes return an empty string without setting ErrorInfo, so an empty
            // result alone does not show which case occurred.
            if (p_Index < 0 || p_Index >= m_dtrReader.FieldCount)
            {
                return "";
            }

            return m_dtrReader.GetName(p_Index);
        }
        #endregion

    }

    /// <summary>
    /// Holds the connection settings, one OleDbConnection, one reused command whose parameters
    /// persist between calls, and the current transaction. CDataSet instances share this connection
    /// object through GetConnection.
    /// </summary>
    public class CAdoConnection
    {
        #region 成员变量
        protected OleDbConnection m_conDBConnection = null;//连接对象
        protected OleDbCommand m_cmdCommand = null;//命令对象

        protected DataBaseType m_eumDBType;		// 数据库类型
        protected string m_strUserID;		// 数据库连接用户名
        protected string m_strPassword;	// 数据库连接密码
        protected string m_strSysDataBase;// 数据库系统库
        protected string m_strDBName;		// 数据库名
        /// <summary>
        /// Not initialized, so ErrorInfo returns null until a method sets it. The success paths set
        /// it to an empty string.
        /// </summary>
        protected string m_strError;          // 错误信息

        /// <summary>
        /// Non-null means a transaction is in progress. Close, CommitTrans and RollbackTrans clear
        /// it; BeginTrans replaces it.
        /// </summary>
        protected OleDbTransaction m_objTrans = null;//数据库事务
        #endregion

        #region 属性设置

        public DataBaseType DBType
        {
            get
            {
                return m_eumDBType;
            }
            set
            {
                m_eumDBType = value;
            }
        }
        public string UserID
        {
            get
            {
                return m_strUserID;
            }
            set
            {
                m_strUserID = value;
            }
        }
        public string Password
        {
            get
            {
                return m_strPassword;
            }
            set
            {
                m_strPassword = value;
            }
        }
        public string DbName
        {
            get
            {
                return m_strDBName;
            }
            set
            {
                m_strDBName = value;
            }

        }

        public string SysDbName
        {
            get
            {
                return m_strSysDataBase;
            }
            set
            {
                m_strSysDataBase = value;
            }
        }
        public string ErrorInfo
        {
            get
            {
                return m_strError;
            }
        }
        /// <summary>
        /// Number of reconnects after the first attempt in every retry loop. The default of 2
        /// allows three executions in all.
        /// </summary>
        protected short m_iRetryNumber = 2;
        public short RetryNumber
        {
            get
            {
                return m_iRetryNumber;
            }
            set
            {
                m_iRetryNumber = value;
            }
        }

        /// <summary>
        /// Counter behind GenerateParameterName. It is never reset, so names keep
        /// increasing for the life of the object.
        /// </summary>
        protected int m_iParamIndex = 1;
        /// <summary>
        /// Only reflects m_objTrans. It does not check whether the connection that began the
        /// transaction is still open.
        /// </summary>
        public bool IsInTrans
        {
            get
            {
                return (m_objTrans != null);
            }
        }

        public OleDbTransaction Transaction
        {
            get
            {
                return m_objTrans;
            }
        }

        #endregion

        #region 构造函数
        // 构造函数，创建连接对象与命令对象。
        public CAdoConnection()
        {
            if (m_conDBConnection == null)
            {
                m_conDBConnection = new OleDbConnection();
            }

            if (m_cmdCommand == null)
            {
                m_cmdCommand = new OleDbCommand();
            }
        }
        #endregion

        #region 帮助函数
        //检查参数名
        private bool CheckParameter(string p_strParaName)
        {
            if (p_strParaName == null || p_strParaName == "")
            {
                m_strError = "参数名称为空。";
                return false;
            }

            if (!m_cmdCommand.Parameters.Contains(p_strParaName))
            {
                m_strError = "参数不存在。";
                return false;
            }
            return true;
        }

        //获得参数名称
        public string GenerateParameterName()
        {
            // Post-increment: the first call returns ":a1" and the next ":a2". GenerateParameter
            // does not use these names.
            return ":a" + (m_iParamIndex++).ToString();
        }

        #endregion

        #region 数据库连接函数
        //检查对象的实际连接状态
        //返回值：当前对象已经连接数据库返回true，否则返回false
        public bool IsConnected()
        {
            // Only the Open state counts. Executing, Fetching, Connecting and Broken all return
            // false and lead the execute paths to call Connect.
            if (m_conDBConnection.State == ConnectionState.Open)
            {
                return true;
            }
            return false;
        }

        //使用上一次调用Connect(p_eumDBType，p_strDBName，p_strUserID，p_strPassword)保存的
        //数据库参数连接数据库
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Connect()
        {
            string strConnect = "";
            // Built fresh from the stored fields on every call, so changing DBType or DbName
            // through the properties takes effect at the next Connect. Types without a case here,
            // SQLServer among them, leave the string empty; opening with it throws, which is
            // caught and returned as false.
            switch (m_eumDBType)
            {
                case DataBaseType.Access:
                    strConnect = "Provider=Microsoft.Jet.OLEDB.4.0;";
                    strConnect += "Data Source=" + m_strDBName + ";";
                    strConnect += "User ID=" + m_strUserID + ";";
                    // Without a system database, the password is sent as the Jet database
                    // password. With one, it goes with the user ID to the workgroup file named by
                    // SysDbName.
                    if (m_strSysDataBase == null || m_strSysDataBase == "")
                    {
                        strConnect += "Jet OLEDB:Database Password=" + m_strPassword;
                    }
                    else
                    {
                        strConnect += "Password=" + m_strPassword;
                        strConnect += ";Jet OLEDB:System database=" + m_strSysDataBase;
                    }
                    break;
                case DataBaseType.Oracle:
                    strConnect = "Provider=OraOLEDB.Oracle;Data Source=" + m_strDBName + ";";
                    strConnect += "User ID=" + m_strUserID + ";";
                    strConnect += "Password=" + m_strPassword;
                    break;
                case DataBaseType.Excel:
                    // DbName is the workbook path. HDR=No makes Jet treat the first sheet row as
                    // data, so columns get generic names instead of header text. User and password
                    // are not used.
                    strConnect = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source='" + m_strDBName + "';Extended Properties='Excel 8.0;HDR=No;IMEX=1';";
                    break;
            }

            try
            {
                // The connection is closed before its string is changed, because OleDbConnection
                // does not allow setting ConnectionString while open. Close also drops any stored
                // transaction.
                Close();
                m_conDBConnection.ConnectionString = strConnect;

                m_conDBConnection.Open();
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
            m_strError = "";
            return true;
        }

        //使用参数连接数据库并保存。如果下一次试图连接数据库
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Connect(DataBaseType p_eumDBType, string p_strDBName, string p_strUserID, string p_strPassword)
        {
            // SysDbName is not among the parameters; it keeps whatever the property last set,
            // which decides the Access password form.
            m_eumDBType = p_eumDBType;
            m_strDBName = p_strDBName;
            m_strUserID = p_strUserID;
            m_strPassword = p_strPassword;
            return Connect();
        }

        //关闭与数据库之间的连接
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool Close()
        {
            // Returns true when already closed. The transaction is cleared only when a close
            // actually happened.
            if (m_conDBConnection.State != ConnectionState.Closed)
            {
                try
                {
                    m_conDBConnection.Close();
                    m_objTrans = null;
                }
                catch (Exception e)
                {
                    m_strError = e.Message;
                    return false;
                }
            }
            return true;
        }

        //获取当前对象的Connection对象
        //返回值：当前对象的Connection对象
        public OleDbConnection GetConnection()
        {
            return m_conDBConnection;
        }
        #endregion

        #region 数据库操作函数

        //执行更新语句
        //绑定需要执行的SQL语句,使用p_strSql执行SQL传输到ODBC
        //返回值：成功返回所影响的行数，失败返回-1并获得具体错误信息
        public int ExecuteSQL(string p_strSql)
        {
            // Uses the same retry scheme as CDataSet.Open: one attempt plus up to RetryNumber
            // reconnects, and only for lost-connection errors.
            int iCount = 0;

            if (!IsConnected())
            {
                if (!Connect())
                {
                    m_strError = "数据库连接失败";
                    return -1;
                }
            }

            // The shared command keeps its Parameters and Transaction from earlier calls.
            // Parameters added for another statement are sent with this one unless ClearParameters
            // is called first.
            m_cmdCommand.CommandType = CommandType.Text;
            m_cmdCommand.Connection = m_conDBConnection;
            m_cmdCommand.CommandText = p_strSql;

            bool bRetry = true;
            short iRetryTime = m_iRetryNumber;
            while (bRetry || iRetryTime >= 0)
            {
                bRetry = false;
                try
                {
                    m_strError = "";
                    m_cmdCommand.Prepare();
                    iCount = m_cmdCommand.ExecuteNonQuery();
                    break;
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!IsConnected()))
                    {
                        if (iRetryTime > 0)
                        {
                            Connect();
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }
                finally
                {
                    iRetryTime--;
                }
            }
            // A provider count of -1, returned for statements that affect no rows, looks the same
            // as failure. ErrorInfo is empty on success and tells the two apart.
            if (m_strError == "")
            {
                return iCount;
            }
            return -1;
        }

        #endregion

        #region 数据库参数操作函数

        //分配参数空间
        protected bool GenerateParameter(out OleDbParameter p_objParam)
        {
            // Always succeeds, since new never yields null. The placeholder name and type are
            // overwritten by every caller of this overload.
            p_objParam = new OleDbParameter("a1", OleDbType.VarBinary);
            return (p_objParam != null);
        }

        protected bool GenerateParameter(string p_strName, OleDbType p_Type, int p_iSize, out OleDbParameter p_objParam)
        {

            p_objParam = new OleDbParameter(p_strName, p_Type, p_iSize);
            return (p_objParam != null);
        }
        //通过参数名称增加参数，参数类型:字符串
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, string p_strValue, int p_iSize, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            if (!GenerateParameter(out param))
            {
                return false;
            }

            // Name, type and size are set after construction, so the placeholder values from
            // GenerateParameter never reach the command.
            param.ParameterName = p_strName;
            param.OleDbType = OleDbType.VarChar;
            param.Size = p_iSize;
            param.Direction = p_eumDirection;
            param.Value = p_strValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }

        //通过参数名称增加参数，参数类型:隐式转换为int类型
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, int p_iValue, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            if (!GenerateParameter(out param))
            {
                return false;
            }

            param.ParameterName = p_strName;
            param.OleDbType = OleDbType.Integer;
            param.Direction = p_eumDirection;
            param.Value = p_iValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }

        //通过参数名称增加参数，参数类型:隐式转换为bool类型
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, bool p_bValue, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            if (!GenerateParameter(out param))
            {
                return false;
            }

            param.ParameterName = p_strName;
            param.OleDbType = OleDbType.Boolean;
            param.Direction = p_eumDirection;
            param.Value = p_bValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }

        //通过参数名称增加参数，参数类型:隐式转换为double
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, double p_dValue, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            if (!GenerateParameter(out param))
            {
                return false;
            }

            param.ParameterName = p_strName;
            param.OleDbType = OleDbType.Double;
            param.Direction = p_eumDirection;
            param.Value = p_dValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }

        //通过参数名称增加参数，参数类型:隐式转换为object类型
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, Object p_objValue, int p_iSize, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            // The object is sent as OleDbType.Binary with the given size, whatever its runtime
            // type.
            if (!GenerateParameter(p_strName, OleDbType.Binary, p_iSize, out param))
            {
                return false;
            }

            param.Direction = p_eumDirection;
            param.Value = p_objValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }
        //通过参数名称增加参数，参数类型:隐式转换为DateTime类型
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool AddCommandParameter(string p_strName, DateTime p_dateValue, ParameterDirection p_eumDirection)
        {
            OleDbParameter param = null;
            if (!GenerateParameter(out param))
            {
                return false;
            }

            param.ParameterName = p_strName;
            param.OleDbType = OleDbType.DBTimeStamp;
            param.Direction = p_eumDirection;
            param.Value = p_dateValue;
            try
            {
                m_strError = "";
                m_cmdCommand.Parameters.Add(param);
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }
        }
        //清除参数
        //返回值：成功返回true
        public bool ClearParameters()
        {
            // Parameters otherwise pile up across ExecuteSQL and ExcuteStoreProcdure calls,
            // because the same command is reused.
            m_cmdCommand.Parameters.Clear();
            return true;
        }
        //通过参数名称获得参数，参数类型:int类型
        //返回值：成功返回true，p_iParaValue为参数值，失败返回false并获得具体错误信息，p_iParaValue为0
        public bool GetParameterValue(string p_strParaName, out int p_iParaValue)
        {
            p_iParaValue = 0;
            // Looks the name up in the shared command, so it reads values left there by the last
            // execution, such as output parameters of a stored procedure.
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                // A DBNull value, as when an output parameter was never set, makes the conversion
                // throw and the method return false.
                p_iParaValue = Convert.ToInt32(m_cmdCommand.Parameters[p_strParaName].Value);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过参数名称获得参数，参数类型:string类型
        //返回值：成功返回true，p_strParaValue为参数值，失败返回false并获得具体错误信息，p_strParaValue为空字符串
        public bool GetParameterValue(string p_strParaName, out string p_strParaValue)
        {
            p_strParaValue = "";
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                p_strParaValue = Convert.ToString(m_cmdCommand.Parameters[p_strParaName].Value);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }


        //通过参数名称获得参数，参数类型:double类型
        //返回值：成功返回true，p_dParaValue为参数值，失败返回false并获得具体错误信息，p_dParaValue为0.0
        public bool GetParameterValue(string p_strParaName, out double p_dParaValue)
        {
            p_dParaValue = 0.0;
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                p_dParaValue = Convert.ToDouble(m_cmdCommand.Parameters[p_strParaName].Value);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //通过参数名称获得参数，参数类型:bool类型
        //返回值：成功返回true，p_bParaValue为参数值，失败返回false并获得具体错误信息，p_bParaValue为false
        public bool GetParameterValue(string p_strParaName, out bool p_bParaValue)
        {
            p_bParaValue = false;
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                p_bParaValue = Convert.ToBoolean(m_cmdCommand.Parameters[p_strParaName].Value);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }
        //通过参数名称获得参数，参数类型:DateTime类型
        //返回值：成功返回true，p_dtParaValue为参数值，失败返回false并获得具体错误信息，p_dtParaValue为DateTime。Today
        public bool GetParameterValue(string p_strParaName, out DateTime p_dtParaValue)
        {
            p_dtParaValue = DateTime.Today;
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                p_dtParaValue = Convert.ToDateTime(m_cmdCommand.Parameters[p_strParaName].Value);
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;

        }

        //通过参数名称获得参数，参数类型:object类型
        //返回值：成功返回true，p_objParaValue为参数值，失败返回false并获得具体错误信息，p_objParaValue为null
        public bool GetParameterValue(string p_strParaName, out object p_objParaValue)
        {
            p_objParaValue = null;
            if (!CheckParameter(p_strParaName))
            {
                return false;
            }

            try
            {
                p_objParaValue = m_cmdCommand.Parameters[p_strParaName].Value;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

            m_strError = "";
            return true;
        }

        //执行存储过程
        //绑定当前对象上不包含返回值的存储过程p_strProcedureName，执行参数由AddCommandParameter设置
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool ExcuteStoreProcdure(string p_strProcedureName)
        {
            if (!IsConnected())
            {
                if (!Connect())
                {
                    m_strError = "数据库连接失败";
                    return false;
                }
            }

            // Parameters must be added before this call; the procedure receives the whole current
            // collection. Unlike ExecuteSQL there is no Prepare step.
            m_cmdCommand.CommandType = CommandType.StoredProcedure;
            m_cmdCommand.Connection = m_conDBConnection;
            m_cmdCommand.CommandText = p_strProcedureName;

            short iRetryTime = m_iRetryNumber;
            bool bRetry = true;
            while (bRetry || iRetryTime >= 0)
            {
                bRetry = false;
                try
                {
                    m_strError = "";
                    m_cmdCommand.ExecuteNonQuery();
                    break;
                }
                catch (Exception e)
                {
                    m_strError = e.Message.ToString();
                    if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!IsConnected()))
                    {
                        if (iRetryTime > 0)
                        {
                            Connect();
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                finally
                {
                    iRetryTime--;
                }
            }

            return m_strError == "";
        }
        #endregion

        #region 数据库事务处理函数

        //开始事务
        //保存当前事务状态并开始事务，若已处于事务状态，则回滚前一事务
        //返回值：成功返回true，失败返回false，并获得具体错误信息
        public bool BeginTrans()
        {
            // A transaction already in progress is rolled back, with errors ignored, and the field
            // is cleared before a new one starts, so at most one transaction exists per
            // connection.
            if (IsInTrans)
            {
                try
                {
                    m_objTrans.Rollback();
                }
                catch (Exception)
                {

                }
                m_objTrans = null;
            }

            try
            {
                // Requires an open connection. This method does not call Connect, so on a closed
                // connection BeginTransaction throws and false is returned.
                m_objTrans = m_conDBConnection.BeginTransaction();
                if (m_objTrans != null)
                {
                    if (m_cmdCommand != null)
                    {
                        // Only the shared command gets the transaction here. CDataSet picks it up
                        // from the Transaction property when it opens.
                        m_cmdCommand.Transaction = m_objTrans;
                    }
                    return true;
                }

                return false;

            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                return false;
            }

        }
        //提交事务
        //保存当前事务状态并提交事务
        //返回值：成功返回true，失败返回false并获得具体错误信息
        public bool CommitTrans()
        {
            if (!IsInTrans)
            {
                m_strError = "当前不在事务内";
                return false;
            }

            try
            {
                // The field and the command's link are cleared only after Commit succeeds; on
                // failure the catch clears them too.
                m_objTrans.Commit();
                m_objTrans = null;
                m_cmdCommand.Transaction = null;
                m_strError = "";
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                // Lost-connection errors are reported as "Disconnected" instead of the provider
                // text, so callers can test for that one string.
                if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!IsConnected()))
                {
                    m_strError = "Disconnected";
                }
                // The transaction is dropped even when Commit failed, so IsInTrans is false
                // afterward and a new BeginTrans will not try to roll it back.
                m_objTrans = null;
                m_cmdCommand.Transaction = null;
                return false;
            }
        }
        //回滚事务
        //保存当前事务状取消事务所做的所有操作
        //返回值：成功返回true,失败返回false并获得具体错误信息
        public bool RollbackTrans()
        {
            if (!IsInTrans)
            {
                m_strError = "当前不在事务内";
                return false;
            }

            try
            {
                m_objTrans.Rollback();
                m_objTrans = null;
                m_cmdCommand.Transaction = null;
                m_strError = "";
                return true;
            }
            catch (Exception e)
            {
                m_strError = e.Message.ToString();
                // Same reporting as CommitTrans: lost-connection failures become "Disconnected",
                // and the transaction is dropped either way.
                if (e.Message.Contains("ORA-12571") || e.Message.Contains("ORA-03113") || (!IsConnected()))
                {
                    m_strError = "Disconnected";
                }
                m_objTrans = null;
                m_cmdCommand.Transaction = null;
                return false;
            }
        }

        #endregion

        #region 数据库语句参数化处理
        /// <summary>
        /// Turns text into a quoted SQL literal for the stored database type. Oracle and Access map
        /// null or empty input to ''. Any other type returns the input unchanged and unquoted, null
        /// included.
        /// </summary>
        public string FormatString(string p_str)
        {
            string strReturn = p_str;
            string strTmpRet = "";
            string strLeft = "";

            switch (m_eumDBType)
            {
                case DataBaseType.Oracle:
                    if (strReturn == null || strReturn == "")
                    {
                        return "''";
                    }

                    // Text without quotes or ampersands only needs wrapping, so abc becomes 'abc'.
                    if ((!strReturn.Contains("'")) && (!strReturn.Contains("&")))
                    {
                        strReturn = "'" + strReturn + "'";
                    }
                    else
                    {
                        // Plain runs collect in strLeft; each quote or ampersand flushes the run
                        // as a quoted piece and appends CHR(39) or CHR(38). For O'Neil&Co this
                        // builds 'O'||CHR(39)||'Neil'||CHR(38)||'Co'.
                        foreach (char ch in strReturn)
                        {
                            switch (ch)
                            {
                                case '\'':
                                    strTmpRet += (strLeft != "" ? "'" + strLeft + "'||" : "") + "CHR(39)||";
                                    strLeft = "";
                                    break;
                                case '&':
                                    strTmpRet += (strLeft != "" ? "'" + strLeft + "'||" : "") + "CHR(38)||";
                                    strLeft = "";
                                    break;
                                default:
                                    strLeft += ch;
                                    break;
                            }
                        }

                        // A pending plain run becomes the final quoted piece, which needs no
                        // trailing concatenation operator.
                        if (strLeft != "")
                        {
                            strReturn = strTmpRet + "'" + strLeft + "'";
                        }
                        else
                        {
                            // When the text ends on a special character, the trailing || is
                            // trimmed: a' gives 'a'||CHR(39). The start is never a pipe, so only
                            // the end is affected.
                            strReturn = strTmpRet.Trim('|');
                        }
                    }
                    break;
                case DataBaseType.Access:
                    if (strReturn == null || strReturn == "")
                    {
                        return "''";
                    }
                    // Access escapes by doubling quotes: it's becomes 'it''s'.
                    strReturn = "'" + strReturn.Replace("'", "''") + "'";
                    break;
            }

            return strReturn;
        }

        /// <summary>
        /// Returns the bare word null for null input or text that does not parse as a date, so the
        /// result can go straight into SQL.
        /// </summary>
        public string FormatDateTime(object p_DataTime)
        {
            string strReturn = "null";
            if (p_DataTime == null)
            {
                return strReturn;
            }

            DateTime dt;
            // The value is parsed from its ToString text in the current culture, so a DateTime
            // input loses fractional seconds and strings must match that culture.
            if (!DateTime.TryParse(p_DataTime.ToString(), out dt))
            {
                return strReturn;
            }

            switch (m_eumDBType)
            {
                case DataBaseType.Oracle:
                    // The invariant format and the matching TO_DATE mask keep the result
                    // independent of the client and server date settings.
                    strReturn = " TO_DATE('" + dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "','yyyy-mm-dd hh24:mi:ss') ";
                    break;
                case DataBaseType.Access:
                    // The G pattern follows the current culture, so CDATE has to read the same
                    // culture on the Access side.
                    strReturn = " CDATE('" + dt.ToString("G") + "')";
                    break;
                // No format is set for SQLServer, so valid dates also come back as null.
                case DataBaseType.SQLServer:
                    break;
                default:
                    // Excel falls here and gets the date text without quotes or a function around
                    // it.
                    strReturn = dt.ToString("G");
                    break;
            }

            return strReturn;
        }

        /// <summary>
        /// Matches on the runtime type's full name in upper case. Types not listed, such as
        /// unsigned integers or strings, return the word null.
        /// </summary>
        public string FormatNumber(object p_Num)
        {
            string strReturn = "null";
            if (p_Num == null)
            {
                return strReturn;
            }

            switch (p_Num.GetType().ToString().ToUpper())
            {
                case "SYSTEM.DECIMAL":
                case "SYSTEM.DOUBLE":
                case "SYSTEM.INT16":
                case "SYSTEM.INT32":
                case "SYSTEM.INT64":
                case "SYSTEM.SINGLE":
                    // Convert.ToString uses the current culture, so the decimal separator depends
                    // on the thread's settings.
                    strReturn = Convert.ToString(p_Num);
                    break;
                case "SYSTEM.BYTE":
                case "SYSTEM.BOOLEAN":
                    // Booleans become 1 or 0.
                    strReturn = Convert.ToString(Convert.ToInt32(p_Num));
                    break;
            }

            return strReturn;
        }
        #endregion

        #region 获取表名
        /// <summary>
        /// Needs an open connection; the schema call's exceptions are not caught here, so they
        /// reach the caller.
        /// </summary>
        public ArrayList GetTableNames()
        {
            // The restriction slots are catalog, schema, table name and table type. Only the type
            // is fixed, to TABLE, which leaves out views and system tables.
            DataTable dt = m_conDBConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });

            if (dt == null)
            {
                return null;
            }

            ArrayList alTableNames = new ArrayList();
            foreach (DataRow row in dt.Rows)
            {
                alTableNames.Add(row["TABLE_NAME"].ToString());
            }

            return alTableNames;
        }
        #endregion
    }

}
