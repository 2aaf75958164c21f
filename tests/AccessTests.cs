using System;
using System.Collections;
using System.Data;
using System.IO;
using DrabeNix.ADODB;
using Xunit;

// The jobs on an Access database: an empty file of the test's own, through the OleDb stand-in.
public class AccessTests : IDisposable
{
    private readonly string m_strFile = Path.GetTempFileName();
    private readonly CAdoConnection m_adoCon = new CAdoConnection();
    /// <summary>
    /// Has whole seconds and is the same moment as the text literal in InsertTwoRows, so the first
    /// row's picked value compares equal to it.
    /// </summary>
    private readonly DateTime m_dtPicked = new DateTime(2026, 12, 13, 10, 20, 30);

    public AccessTests()
    {
        Assert.True(m_adoCon.Connect(DataBaseType.Access, m_strFile, "", ""), m_adoCon.ErrorInfo);
        m_adoCon.ExecuteSQL("CREATE TABLE fruit (id INTEGER, name TEXT, price REAL, picked DATETIME, ripe INTEGER, data BLOB)");
        // Success of the CREATE statement is judged by an empty ErrorInfo rather than by the count
        // it returns.
        Assert.Equal("", m_adoCon.ErrorInfo);
    }

    public void Dispose()
    {
        m_adoCon.Close();
        File.Delete(m_strFile);
    }

    private void InsertTwoRows()
    {
        Assert.Equal(1, m_adoCon.ExecuteSQL("INSERT INTO fruit (id, name, price, picked, ripe) VALUES (1, 'apple', 0.5, '2026-12-13 10:20:30', 1)"));
        // Leaves price, picked, ripe and data NULL in row 2. The NULL checks in
        // DataSetReadsRowsThroughEveryGetter depend on this.
        Assert.Equal(1, m_adoCon.ExecuteSQL("INSERT INTO fruit (id, name) VALUES (2, 'pear')"));
    }

    [Fact]
    public void ConnectCloseAndConnectAgainWithSavedSettings()
    {
        Assert.True(m_adoCon.IsConnected());
        Assert.True(m_adoCon.Close());
        Assert.False(m_adoCon.IsConnected());
        Assert.True(m_adoCon.Connect(), m_adoCon.ErrorInfo);
        // Connect with no arguments reuses the type, file and credentials saved by the first
        // Connect.
        Assert.Equal(new ArrayList { "fruit" }, m_adoCon.GetTableNames());
    }

    [Fact]
    public void ExecuteSqlReturnsTheRowsItAffects()
    {
        InsertTwoRows();
        // Counts row 2 as well, even though its ripe value starts as NULL.
        Assert.Equal(2, m_adoCon.ExecuteSQL("UPDATE fruit SET ripe = 0"));
        Assert.Equal(1, m_adoCon.ExecuteSQL("DELETE FROM fruit WHERE id = 2"));
    }

    [Fact]
    public void StatementTakesParametersFromEveryOverload()
    {
        string[] strNames = new string[6];
        for (int i = 0; i < strNames.Length; i++)
        {
            // Six names give one parameter per column. The INSERT below has no column list, so the
            // values bind in the table's column order.
            strNames[i] = m_adoCon.GenerateParameterName();
        }
        Assert.True(m_adoCon.AddCommandParameter(strNames[0], 7, ParameterDirection.Input));
        Assert.True(m_adoCon.AddCommandParameter(strNames[1], "kiwi", 10, ParameterDirection.Input));
        Assert.True(m_adoCon.AddCommandParameter(strNames[2], 1.5, ParameterDirection.Input));
        Assert.True(m_adoCon.AddCommandParameter(strNames[3], m_dtPicked, ParameterDirection.Input));
        Assert.True(m_adoCon.AddCommandParameter(strNames[4], true, ParameterDirection.Input));
        Assert.True(m_adoCon.AddCommandParameter(strNames[5], new byte[] { 1, 2, 3 }, 3, ParameterDirection.Input));
        Assert.Equal(1, m_adoCon.ExecuteSQL("INSERT INTO fruit VALUES (" + string.Join(", ", strNames) + ")"));

        CDataSet dsRow = new CDataSet(m_adoCon);
        Assert.True(dsRow.Open("SELECT * FROM fruit"), dsRow.ErrorInfo);
        object objValue;
        string strName;
        DateTime dtPicked;
        Assert.True(dsRow.GetFieldValeByName("name", out strName));
        Assert.Equal("kiwi", strName);
        Assert.True(dsRow.GetFieldValeByName("picked", out dtPicked));
        Assert.Equal(m_dtPicked, dtPicked);
        Assert.True(dsRow.GetFieldValeByName("data", out objValue));
        Assert.Equal(new byte[] { 1, 2, 3 }, objValue);
        Assert.True(dsRow.GetFieldValeByName("id", out objValue));
        // SQLite hands integers back as 64-bit values. The int 7 and the bool true, which is
        // stored as 1, therefore read back as 7L and 1L, while 1.5 stays a double.
        Assert.Equal(7L, objValue);
        Assert.True(dsRow.GetFieldValeByName("price", out objValue));
        Assert.Equal(1.5, objValue);
        Assert.True(dsRow.GetFieldValeByName("ripe", out objValue));
        Assert.Equal(1L, objValue);
    }

    [Fact]
    public void DataSetReadsRowsThroughEveryGetter()
    {
        InsertTwoRows();
        CDataSet dsRows = new CDataSet(m_adoCon);
        Assert.True(dsRows.Open("SELECT id, name, price, picked, ripe FROM fruit ORDER BY id"), dsRows.ErrorInfo);
        Assert.Equal(5, dsRows.FieldCount);
        Assert.Equal("price", dsRows.GetFieldName(2));
        Assert.False(dsRows.EOF);

        int iId;
        string strName;
        double dPrice;
        DateTime dtPicked;
        bool bRipe;
        object objPrice;
        Assert.True(dsRows.GetFieldValeByName("id", out iId));
        Assert.True(dsRows.GetFieldValeByName("name", out strName));
        Assert.True(dsRows.GetFieldValeByName("price", out dPrice));
        Assert.True(dsRows.GetFieldValeByName("picked", out dtPicked));
        Assert.True(dsRows.GetFieldValeByName("ripe", out bRipe));
        Assert.Equal((1, "apple", 0.5, m_dtPicked, true), (iId, strName, dPrice, dtPicked, bRipe));

        // The second row's price is NULL.
        Assert.False(dsRows.Next());
        Assert.True(dsRows.GetFieldValeByName("price", out strName));
        Assert.Equal("", strName);
        Assert.True(dsRows.GetFieldValeByName("price", out objPrice));
        Assert.Equal(DBNull.Value, objPrice);
        Assert.False(dsRows.GetFieldValeByName("price", out dPrice));
        Assert.NotEqual("", dsRows.ErrorInfo);
        Assert.True(dsRows.Next());
        Assert.True(dsRows.EOF);
        dsRows.Close();

        // A row that fails to read ends the rows.
        Assert.True(dsRows.Open("SELECT abs(v) AS a FROM (SELECT 1 AS v UNION ALL SELECT -9223372036854775808)"), dsRows.ErrorInfo);
        // abs of the smallest 64-bit integer overflows in SQLite while stepping to the second row.
        // Next then reports the end, sets EOF and keeps SQLite's message in ErrorInfo.
        Assert.True(dsRows.Next());
        Assert.True(dsRows.EOF);
        Assert.Contains("integer overflow", dsRows.ErrorInfo);
    }

    [Fact]
    public void OpenFillsADataTable()
    {
        InsertTwoRows();
        DataTable dtRows = null;
        // A null DataTable passed by ref comes back as a filled table.
        Assert.True(new CDataSet(m_adoCon).Open("SELECT id, name FROM fruit ORDER BY id", ref dtRows));
        Assert.Equal(2, dtRows.Rows.Count);
        Assert.Equal("pear", dtRows.Rows[1]["name"]);
    }

    [Fact]
    public void CommitKeepsRollbackDropsAndADataSetSeesTheTransaction()
    {
        Assert.True(m_adoCon.BeginTrans(), m_adoCon.ErrorInfo);
        Assert.Equal(1, m_adoCon.ExecuteSQL("INSERT INTO fruit (id, name) VALUES (1, 'apple')"));
        Assert.True(m_adoCon.RollbackTrans(), m_adoCon.ErrorInfo);

        Assert.True(m_adoCon.BeginTrans(), m_adoCon.ErrorInfo);
        Assert.Equal(1, m_adoCon.ExecuteSQL("INSERT INTO fruit (id, name) VALUES (2, 'pear')"));
        CDataSet dsRows = new CDataSet(m_adoCon);
        string strName;
        Assert.True(dsRows.Open("SELECT name FROM fruit"), dsRows.ErrorInfo);
        Assert.True(dsRows.GetFieldValeByName("name", out strName));
        Assert.Equal("pear", strName);
        dsRows.Close();
        DataTable dtRows = null;
        Assert.True(dsRows.Open("SELECT name FROM fruit", ref dtRows), dsRows.ErrorInfo);
        Assert.Single(dtRows.Rows);
        Assert.True(m_adoCon.CommitTrans(), m_adoCon.ErrorInfo);
        Assert.False(m_adoCon.IsInTrans);

        int iCount;
        Assert.True(dsRows.Open("SELECT COUNT(*) AS n FROM fruit"), dsRows.ErrorInfo);
        Assert.True(dsRows.GetFieldValeByName("n", out iCount));
        // The count is 1 because the rolled-back apple is gone and only the committed pear
        // remains.
        Assert.Equal(1, iCount);
    }

    [Fact]
    public void GetTableNamesListsTablesButNotViews()
    {
        m_adoCon.ExecuteSQL("CREATE TABLE basket (id INTEGER)");
        m_adoCon.ExecuteSQL("CREATE VIEW ripe_fruit AS SELECT * FROM fruit WHERE ripe = 1");
        // The view is left out because the schema query asks for TABLE. The names come back sorted
        // by name.
        Assert.Equal(new ArrayList { "basket", "fruit" }, m_adoCon.GetTableNames());
    }

    [Fact]
    public void AccessLiteralsReadBack()
    {
        // The row must read back unchanged. The quote inside "O'K" checks the string escaping, and
        // 2.5f is exact in float, so it compares equal to the double 2.5.
        string strSql = "INSERT INTO fruit (id, name, price, picked) VALUES (" + m_adoCon.FormatNumber(1) + ", "
            + m_adoCon.FormatString("O'K") + ", " + m_adoCon.FormatNumber(2.5f) + ", " + m_adoCon.FormatDateTime(m_dtPicked) + ")";
        Assert.Equal(1, m_adoCon.ExecuteSQL(strSql));

        CDataSet dsRow = new CDataSet(m_adoCon);
        Assert.True(dsRow.Open("SELECT name, price, picked FROM fruit WHERE id = 1"), dsRow.ErrorInfo);
        string strName;
        double dPrice;
        DateTime dtPicked;
        Assert.True(dsRow.GetFieldValeByName("name", out strName));
        Assert.True(dsRow.GetFieldValeByName("price", out dPrice));
        Assert.True(dsRow.GetFieldValeByName("picked", out dtPicked));
        Assert.Equal(("O'K", 2.5, m_dtPicked), (strName, dPrice, dtPicked));
    }

    [Fact]
    public void ConnectFailsWithTheReason()
    {
        CAdoConnection adoCon = new CAdoConnection();
        Assert.False(adoCon.Connect(DataBaseType.Access, m_strFile + ".missing", "", ""));
        Assert.Contains(".missing", adoCon.ErrorInfo);
        Assert.False(adoCon.Connect(DataBaseType.Excel, m_strFile + ".xls", "", ""));
        Assert.Contains(".xls", adoCon.ErrorInfo);
        Assert.False(adoCon.Connect(DataBaseType.SQLServer, "server", "sa", ""));
        Assert.False(string.IsNullOrEmpty(adoCon.ErrorInfo));
    }

    [Fact]
    public void FailedStatementAndUnknownParametersReportTheReason()
    {
        // A failed statement returns -1 and leaves SQLite's own message in ErrorInfo.
        Assert.Equal(-1, m_adoCon.ExecuteSQL("INSERT INTO nosuch VALUES (1)"));
        Assert.Contains("no such table: nosuch", m_adoCon.ErrorInfo);

        int iValue;
        Assert.True(m_adoCon.AddCommandParameter(":a1", 1, ParameterDirection.Input));
        // The fixed messages are compared exactly, so an empty name and an unknown name must each
        // keep their own text.
        Assert.False(m_adoCon.GetParameterValue("", out iValue));
        Assert.Equal("参数名称为空。", m_adoCon.ErrorInfo);
        Assert.False(m_adoCon.GetParameterValue(":a9", out iValue));
        Assert.Equal("参数不存在。", m_adoCon.ErrorInfo);
    }

    [Fact]
    public void DataSetNeedsAConnectionAndAFieldName()
    {
        // Without a connection, Open fails with a fixed message. Setting Connection afterwards is
        // enough for the next Open to work.
        CDataSet dsRows = new CDataSet();
        Assert.False(dsRows.Open("SELECT * FROM fruit"));
        Assert.Equal("CAdoConnection实例为空", dsRows.ErrorInfo);

        dsRows.Connection = m_adoCon;
        InsertTwoRows();
        string strValue;
        Assert.True(dsRows.Open("SELECT * FROM fruit"), dsRows.ErrorInfo);
        // An empty field name is refused with its own message rather than read as a field.
        Assert.False(dsRows.GetFieldValeByName("", out strValue));
        Assert.Equal("无效的字段。", dsRows.ErrorInfo);
    }
}
