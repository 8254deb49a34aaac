// Stands in for Bytescout.Spreadsheet.Spreadsheet (commercial library): loads a workbook from a file
// through ExcelDataReader and keeps every sheet's cell values in memory.
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.IO;

namespace Bytescout.Spreadsheet
{
    public class Spreadsheet
    {
        public Workbook Workbook { get; private set; }

        public Spreadsheet()
        {
            Workbook = new Workbook();
        }

        public void LoadFromFile(string fileName)
        {
            List<Worksheet> sheets = new List<Worksheet>();
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    List<object[]> rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        for (int j = 0; j < values.Length; j++)
                        {
                            object value = reader.GetValue(j);
                            if (value is string && ((string)value).Length == 0)
                            {
                                value = null;
                            }
                            values[j] = value;
                        }
                        rows.Add(values);
                    }
                    sheets.Add(new Worksheet(rows));
                }
                while (reader.NextResult());
            }
            Workbook = new Workbook(sheets);
        }

        public void Close()
        {
            Workbook = new Workbook();
        }
    }
}
