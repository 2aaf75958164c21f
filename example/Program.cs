// dotnet run --project example -- TYPE DATABASE USER PASSWORD SQL
// TYPE is a DataBaseType name. A SELECT prints its field names, then each row, tab-separated; any
// other statement prints what ExecuteSQL returns. On a failure it prints ErrorInfo and exits 1.
using System;
using System.Collections.Generic;
using DrabeNix.ADODB;

class Program
{
    static int Main(string[] p_strArgs)
    {
        DataBaseType eumType;
        if (p_strArgs.Length != 5 || !Enum.TryParse(p_strArgs[0], true, out eumType))
        {
            Console.Error.WriteLine("usage: TYPE DATABASE USER PASSWORD SQL (TYPE: Access, Oracle or Excel)");
            return 2;
        }

        CAdoConnection adoCon = new CAdoConnection();
        if (!adoCon.Connect(eumType, p_strArgs[1], p_strArgs[2], p_strArgs[3]))
        {
            Console.WriteLine(adoCon.ErrorInfo);
            return 1;
        }

        string strSql = p_strArgs[4];
        if (!strSql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
        {
            int iCount = adoCon.ExecuteSQL(strSql);
            Console.WriteLine(iCount == -1 && adoCon.ErrorInfo != "" ? adoCon.ErrorInfo : iCount.ToString());
            return iCount == -1 && adoCon.ErrorInfo != "" ? 1 : 0;
        }

        CDataSet dsRows = new CDataSet(adoCon);
        if (!dsRows.Open(strSql))
        {
            Console.WriteLine(dsRows.ErrorInfo);
            return 1;
        }
        List<string> lstNames = new List<string>();
        for (int i = 0; i < dsRows.FieldCount; i++)
        {
            lstNames.Add(dsRows.GetFieldName(i));
        }
        Console.WriteLine(string.Join("\t", lstNames));
        for (; !dsRows.EOF; dsRows.Next())
        {
            List<string> lstValues = new List<string>();
            foreach (string strName in lstNames)
            {
                string strValue;
                dsRows.GetFieldValeByName(strName, out strValue);
                lstValues.Add(strValue);
            }
            Console.WriteLine(string.Join("\t", lstValues));
        }
        dsRows.Close();
        return 0;
    }
}
