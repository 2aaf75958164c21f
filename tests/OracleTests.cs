/*
 * Runs CAdoConnection and CDataSet in Oracle mode against a live server, covering login,
 * parameterised statements, function calls with output parameters, rows returned by a function,
 * recovery from a dropped session, transactions and formatted literals. Each test gets a fresh
 * connection from Connect. The tables are rebuilt by CreateTable, so a rerun starts empty. The SQL
 * run here is PostgreSQL's own, including pg_backend_pid and pg_terminate_backend. Parameters are
 * added to a connection before the statement or call that uses them.
 */
using System;
using System.Data;
using DrabeNix.ADODB;
using Xunit;

// The jobs on Oracle: the PostgreSQL server that stubs/oracle-server.sh installs and starts.
public class OracleTests
{
    private const string DataSource = "localhost/orcl";
    private const string UserID = "adodb";
    private const string Password = "adodb";

    private static CAdoConnection Connect()
    {
        CAdoConnection adoCon = new CAdoConnection();
        Assert.True(adoCon.Connect(DataBaseType.Oracle, DataSource, UserID, Password), adoCon.ErrorInfo);
        return adoCon;
    }

    // A statement whose success ExecuteSQL does not count in rows.
    private static void Execute(CAdoConnection p_adoCon, string p_strSql)
    {
        p_adoCon.ExecuteSQL(p_strSql);
        // Success is judged by ErrorInfo staying empty, and the return value is ignored.
        Assert.Equal("", p_adoCon.ErrorInfo);
    }

    private static void CreateTable(CAdoConnection p_adoCon, string p_strTable)
    {
        // IF EXISTS lets the first run and every later run start from an empty table.
        Execute(p_adoCon, "DROP TABLE IF EXISTS " + p_strTable);
        Execute(p_adoCon, "CREATE TABLE " + p_strTable + " (id INTEGER, name VARCHAR(40), picked TIMESTAMP)");
    }

    private static int CountRows(CAdoConnection p_adoCon, string p_strTable)
    {
        CDataSet dsCount = new CDataSet(p_adoCon);
        int iCount;
        // The count is aliased n so it can be read by name, and the data set is closed before
        // returning.
        Assert.True(dsCount.Open("SELECT COUNT(*) AS n FROM " + p_strTable), dsCount.ErrorInfo);
        Assert.True(dsCount.GetFieldValeByName("n", out iCount));
        dsCount.Close();
        return iCount;
    }

    [Fact]
    public void ConnectsAndRefusesAWrongPassword()
    {
        Assert.True(Connect().IsConnected());
        CAdoConnection adoCon = new CAdoConnection();
        // A separate connection object takes the failed login, and its ErrorInfo carries the
        // server's own message.
        Assert.False(adoCon.Connect(DataBaseType.Oracle, DataSource, UserID, "wrong"));
        Assert.Contains("password authentication failed", adoCon.ErrorInfo);
    }

    [Fact]
    public void StatementTakesNamedParameters()
    {
        CAdoConnection adoCon = Connect();
        CreateTable(adoCon, "ora_params");
        // The two generated names serve as placeholders in the SQL text, so the test relies on
        // them differing.
        string strId = adoCon.GenerateParameterName();
        string strName = adoCon.GenerateParameterName();
        adoCon.AddCommandParameter(strId, 5, ParameterDirection.Input);
        // The size 40 matches the VARCHAR(40) column.
        adoCon.AddCommandParameter(strName, "plum", 40, ParameterDirection.Input);
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_params (id, name) VALUES (" + strId + ", " + strName + ")"));

        CDataSet dsRow = new CDataSet(adoCon);
        string strValue;
        Assert.True(dsRow.Open("SELECT name FROM ora_params WHERE id = 5"), dsRow.ErrorInfo);
        Assert.True(dsRow.GetFieldValeByName("name", out strValue));
        Assert.Equal("plum", strValue);
    }

    [Fact]
    public void StoredProcedureFillsOutputParameters()
    {
        CAdoConnection adoCon = Connect();
        // The function returns p_count doubled, the name upper-cased, the price halved, ripe
        // negated, the time plus one day and the bytes repeated.
        Execute(adoCon, "CREATE OR REPLACE FUNCTION ora_proc(p_name text, INOUT p_count integer, p_ripe boolean, p_price double precision, "
            + "p_data bytea, p_picked timestamp, OUT o_name text, OUT o_price double precision, OUT o_ripe boolean, OUT o_picked timestamp, OUT o_data bytea) "
            + "AS $$ SELECT p_count * 2, upper(p_name), p_price / 2, NOT p_ripe, p_picked + interval '1 day', p_data || p_data $$ LANGUAGE sql");
        Execute(adoCon, "CREATE OR REPLACE FUNCTION ora_twice(p_value integer, OUT o_value integer) AS $$ SELECT p_value * 2 $$ LANGUAGE sql");

        DateTime dtPicked = new DateTime(2026, 12, 13, 10, 20, 30);
        // The parameters are added in the function's argument order: the six inputs with INOUT
        // p_count second, then the five OUT arguments in order.
        adoCon.AddCommandParameter(":a1", "plum", 40, ParameterDirection.Input);
        adoCon.AddCommandParameter(":a2", 21, ParameterDirection.InputOutput);
        adoCon.AddCommandParameter(":a3", true, ParameterDirection.Input);
        adoCon.AddCommandParameter(":a4", 3.0, ParameterDirection.Input);
        adoCon.AddCommandParameter(":a5", new byte[] { 1, 2 }, 2, ParameterDirection.Input);
        adoCon.AddCommandParameter(":a6", dtPicked, ParameterDirection.Input);
        // Output parameters still get a typed starting value, and :o5 starts as null with size 4
        // for the four bytes it receives.
        adoCon.AddCommandParameter(":o1", "", 40, ParameterDirection.Output);
        adoCon.AddCommandParameter(":o2", 0.0, ParameterDirection.Output);
        adoCon.AddCommandParameter(":o3", false, ParameterDirection.Output);
        adoCon.AddCommandParameter(":o4", DateTime.MinValue, ParameterDirection.Output);
        adoCon.AddCommandParameter(":o5", (object)null, 4, ParameterDirection.Output);
        Assert.True(adoCon.ExcuteStoreProcdure("ora_proc"), adoCon.ErrorInfo);

        int iCount;
        string strName;
        double dPrice;
        bool bRipe;
        DateTime dtNext;
        object objData;
        Assert.True(adoCon.GetParameterValue(":a2", out iCount));
        Assert.True(adoCon.GetParameterValue(":o1", out strName));
        Assert.True(adoCon.GetParameterValue(":o2", out dPrice));
        Assert.True(adoCon.GetParameterValue(":o3", out bRipe));
        Assert.True(adoCon.GetParameterValue(":o4", out dtNext));
        Assert.True(adoCon.GetParameterValue(":o5", out objData));
        // Traced: 21 * 2 = 42, upper("plum") = "PLUM", 3.0 / 2 = 1.5, NOT true = false, and the
        // time moves one day later.
        Assert.Equal((42, "PLUM", 1.5, false, dtPicked.AddDays(1)), (iCount, strName, dPrice, bRipe, dtNext));
        Assert.Equal(new byte[] { 1, 2, 1, 2 }, objData);

        // ClearParameters comes first so that ora_twice sees only its own two parameters, even
        // though the names :a1 and :o1 are reused.
        Assert.True(adoCon.ClearParameters());
        adoCon.AddCommandParameter(":a1", 5, ParameterDirection.Input);
        adoCon.AddCommandParameter(":o1", 0, ParameterDirection.Output);
        Assert.True(adoCon.ExcuteStoreProcdure("ora_twice"), adoCon.ErrorInfo);
        Assert.True(adoCon.GetParameterValue(":o1", out iCount));
        Assert.Equal(10, iCount);

        // A call to a function that does not exist returns false, and the error text names the
        // function.
        Assert.False(adoCon.ExcuteStoreProcdure("ora_nosuch"));
        Assert.Contains("ora_nosuch", adoCon.ErrorInfo);
    }

    [Fact]
    public void OpenStoreProcdureReadsTheRowsAFunctionReturns()
    {
        CAdoConnection adoCon = Connect();
        Execute(adoCon, "CREATE OR REPLACE FUNCTION ora_rows() RETURNS TABLE (id integer, name text) "
            + "AS $$ VALUES (1, 'apple'), (2, 'pear') $$ LANGUAGE sql");
        CDataSet dsRows = new CDataSet(adoCon);
        Assert.True(dsRows.OpenStoreProcdure("ora_rows"), dsRows.ErrorInfo);
        int iId;
        string strName;
        Assert.True(dsRows.GetFieldValeByName("id", out iId));
        // With two rows, Next returns false while a row remains, so the following read gets pear.
        // The final Next returns true once it is past the last row.
        Assert.False(dsRows.Next());
        Assert.True(dsRows.GetFieldValeByName("name", out strName));
        Assert.Equal((1, "pear"), (iId, strName));
        Assert.True(dsRows.Next());
    }

    // Ends the connection's server session from a second connection, as a dropped link would.
    private static int DropSession(CAdoConnection p_adoCon)
    {
        CDataSet dsPid = new CDataSet(p_adoCon);
        int iPid;
        // The server process id identifies the session that is about to be ended.
        Assert.True(dsPid.Open("SELECT pg_backend_pid() AS pid"), dsPid.ErrorInfo);
        Assert.True(dsPid.GetFieldValeByName("pid", out iPid));
        dsPid.Close();

        // A second connection ends the session, passing its id as a parameter and letting the
        // server wait up to 5000 ms for it to go.
        CAdoConnection adoKiller = Connect();
        adoKiller.AddCommandParameter(":a1", iPid, ParameterDirection.Input);
        Execute(adoKiller, "SELECT pg_terminate_backend(:a1, 5000)");
        adoKiller.Close();
        return iPid;
    }

    [Fact]
    public void ReconnectsWhenTheServerDropsTheSession()
    {
        CAdoConnection adoCon = Connect();
        CreateTable(adoCon, "ora_retry");
        DropSession(adoCon);
        // The insert still reports one row even though the session was ended, so the connection
        // has reconnected and rerun the statement.
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_retry (id) VALUES (1)"));

        int iPid = DropSession(adoCon);
        CDataSet dsPid = new CDataSet(adoCon);
        int iNewPid;
        Assert.True(dsPid.Open("SELECT pg_backend_pid() AS pid"), dsPid.ErrorInfo);
        Assert.True(dsPid.GetFieldValeByName("pid", out iNewPid));
        // A different process id shows that a new server session was opened.
        Assert.NotEqual(iPid, iNewPid);
        dsPid.Close();

        // With RetryNumber at 0, the dropped session is not retried: ExecuteSQL returns -1 and
        // ErrorInfo keeps the server's termination message.
        adoCon.RetryNumber = 0;
        DropSession(adoCon);
        Assert.Equal(-1, adoCon.ExecuteSQL("INSERT INTO ora_retry (id) VALUES (2)"));
        Assert.Contains("terminating connection", adoCon.ErrorInfo);
    }

    [Fact]
    public void CommitKeepsAndRollbackDrops()
    {
        CAdoConnection adoCon = Connect();
        CreateTable(adoCon, "ora_trans");
        Assert.True(adoCon.BeginTrans(), adoCon.ErrorInfo);
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_trans (id) VALUES (1)"));
        Assert.True(adoCon.RollbackTrans(), adoCon.ErrorInfo);
        // The rollback leaves the table empty.
        Assert.Equal(0, CountRows(adoCon, "ora_trans"));

        Assert.True(adoCon.BeginTrans(), adoCon.ErrorInfo);
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_trans (id) VALUES (2)"));
        Assert.True(adoCon.CommitTrans(), adoCon.ErrorInfo);
        // The count is taken through a new connection, so the row is shown as committed and not
        // just visible within its own session.
        Assert.Equal(1, CountRows(Connect(), "ora_trans"));

        // A commit that the server refuses reports why.
        Execute(adoCon, "ALTER TABLE ora_trans ADD UNIQUE (id) DEFERRABLE INITIALLY DEFERRED");
        Assert.True(adoCon.BeginTrans(), adoCon.ErrorInfo);
        // The duplicate id 2 is accepted here because the deferred constraint is checked only at
        // commit.
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_trans (id) VALUES (2)"));
        Assert.False(adoCon.CommitTrans());
        Assert.Contains("duplicate key", adoCon.ErrorInfo);
        // The refused commit leaves only the earlier row.
        Assert.Equal(1, CountRows(adoCon, "ora_trans"));
    }

    [Fact]
    public void OracleLiteralsReadBack()
    {
        CAdoConnection adoCon = Connect();
        CreateTable(adoCon, "ora_literals");
        DateTime dtPicked = new DateTime(2026, 12, 13, 10, 20, 30);
        // FormatString turns text containing apostrophes and an ampersand into a literal, and
        // FormatDateTime does the same for the timestamp.
        Assert.Equal(1, adoCon.ExecuteSQL("INSERT INTO ora_literals (id, name, picked) VALUES (1, "
            + adoCon.FormatString("Tom's & Jerry's") + ", " + adoCon.FormatDateTime(dtPicked) + ")"));

        CDataSet dsRow = new CDataSet(adoCon);
        string strName;
        DateTime dtValue;
        Assert.True(dsRow.Open("SELECT name, picked FROM ora_literals"), dsRow.ErrorInfo);
        Assert.True(dsRow.GetFieldValeByName("name", out strName));
        Assert.True(dsRow.GetFieldValeByName("picked", out dtValue));
        // Both values read back unchanged, the timestamp to the second.
        Assert.Equal(("Tom's & Jerry's", dtPicked), (strName, dtValue));
    }
}
