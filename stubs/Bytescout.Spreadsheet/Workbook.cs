// Stands in for Bytescout.Spreadsheet.Workbook (commercial library): the loaded sheets.
using System.Collections.Generic;

namespace Bytescout.Spreadsheet
{
    public class Workbook
    {
        public Worksheets Worksheets { get; private set; }

        public Workbook()
            : this(new List<Worksheet>())
        {
        }

        internal Workbook(List<Worksheet> sheets)
        {
            Worksheets = new Worksheets(sheets);
        }
    }

    public class Worksheets
    {
        private readonly List<Worksheet> _sheets;

        internal Worksheets(List<Worksheet> sheets)
        {
            _sheets = sheets;
        }

        public Worksheet this[int index]
        {
            get { return _sheets[index]; }
        }
    }
}
