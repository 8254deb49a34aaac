// Stands in for Bytescout.Spreadsheet.Worksheet (commercial library). Row and column indexes are 0-based;
// UsedRangeRowMax and Columns.LastFormatedColumn are the indexes of the last used row and column
// (-1 on an empty sheet), so callers loop with "<=".
using System.Collections.Generic;

namespace Bytescout.Spreadsheet
{
    public class Worksheet
    {
        private readonly List<object[]> _rows;

        internal Worksheet(List<object[]> rows)
        {
            _rows = rows;
            int lastRow = -1;
            int lastColumn = -1;
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    if (rows[i][j] != null)
                    {
                        lastRow = i;
                        if (j > lastColumn)
                        {
                            lastColumn = j;
                        }
                    }
                }
            }
            UsedRangeRowMax = lastRow;
            Columns = new Columns(lastColumn);
            Rows = new Rows(this);
        }

        public int UsedRangeRowMax { get; private set; }

        public Columns Columns { get; private set; }

        public Rows Rows { get; private set; }

        public Cell Cell(int row, int column)
        {
            return new Cell(GetValue(row, column));
        }

        internal object GetValue(int row, int column)
        {
            if (row < 0 || row >= _rows.Count || column < 0 || column >= _rows[row].Length)
            {
                return null;
            }
            return _rows[row][column];
        }

        internal bool RowHasValues(int row)
        {
            if (row < 0 || row >= _rows.Count)
            {
                return false;
            }
            foreach (object value in _rows[row])
            {
                if (value != null)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public class Columns
    {
        internal Columns(int lastFormatedColumn)
        {
            LastFormatedColumn = lastFormatedColumn;
        }

        public int LastFormatedColumn { get; private set; }
    }

    public class Rows
    {
        private readonly Worksheet _worksheet;

        internal Rows(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public Row this[int index]
        {
            get { return new Row(_worksheet.RowHasValues(index)); }
        }
    }

    public class Row
    {
        internal Row(bool isNotEmptyCells)
        {
            IsNotEmptyCells = isNotEmptyCells;
        }

        public bool IsNotEmptyCells { get; private set; }
    }
}
