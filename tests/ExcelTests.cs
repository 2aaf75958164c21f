/*
 * Reads the Fruit sheet of the workbook through CDataSet, both row by row and into a DataTable,
 * and checks the sheet names that the connection lists. Each test opens its own connection through
 * Connect.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using DrabeNix.ADODB;
using Xunit;

// The jobs on an Excel workbook: Data/book.xls, with the sheets Fruit (a header row, then text and
// numbers) and Colours.
public class ExcelTests
{
    private static CAdoConnection Connect()
    {
        CAdoConnection adoCon = new CAdoConnection();
        // The workbook is looked up beside the test binaries, with an empty user and password.
        Assert.True(adoCon.Connect(DataBaseType.Excel, Path.Combine(AppContext.BaseDirectory, "Data", "book.xls"), "", ""), adoCon.ErrorInfo);
        return adoCon;
    }

    [Fact]
    public void DataSetReadsASheetsRows()
    {
        CDataSet dsRows = new CDataSet(Connect());
        Assert.True(dsRows.Open("SELECT * FROM [Fruit$] WHERE F1 = 'pear'"), dsRows.ErrorInfo);
        Assert.Equal(3, dsRows.FieldCount);
        int iQty;
        double dPrice;
        Assert.True(dsRows.GetFieldValeByName("F2", out iQty));
        Assert.True(dsRows.GetFieldValeByName("F3", out dPrice));
        Assert.Equal((7, 1.25), (iQty, dPrice));
        // After the single pear row, the test expects Next to return true.
        Assert.True(dsRows.Next());

        DataTable dtRows = null;
        Assert.True(dsRows.Open("SELECT F1 FROM [Fruit$]", ref dtRows));
        // The header text Name comes back as the first data row.
        Assert.Equal(new object[] { "Name", "apple", "pear" }, new object[] { dtRows.Rows[0][0], dtRows.Rows[1][0], dtRows.Rows[2][0] });
    }

    [Fact]
    public void GetTableNamesListsTheSheets()
    {
        Assert.Equal(new ArrayList { "Colours$", "Fruit$" }, Connect().GetTableNames());
    }
}
