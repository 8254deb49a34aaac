// Stands in for Bytescout.Spreadsheet.Cell (commercial library): one cell's value.
// Value is null for an empty cell; ValueAsString is then "" and ValueAsDouble 0.
using System;
using System.Globalization;

namespace Bytescout.Spreadsheet
{
    public class Cell
    {
        internal Cell(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public string ValueAsString
        {
            get
            {
                if (Value == null)
                {
                    return "";
                }
                if (Value is DateTime)
                {
                    return ((DateTime)Value).ToString(CultureInfo.CurrentCulture);
                }
                return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        public double ValueAsDouble
        {
            get
            {
                if (Value == null)
                {
                    return 0;
                }
                if (Value is DateTime)
                {
                    return ((DateTime)Value).ToOADate();
                }
                return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            }
        }
    }
}
