/*
 * A date paired with an interim counter counted in steps of 10 milliseconds. Excel and table
 * output add Interim × 10 ms to the date, and the WADL form is the date as yyyyMMdd followed by
 * the interim as two digits, which ParseQueryProp reads back from a 10-character string.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace RestExcelAddIn.RESTXsd
{
    public class XsdInterimDate : ComplexXsdType
    {
        static readonly string mask = "yyyyMMdd";
        /// <summary>
        /// Starting at MinValue makes GetWadlData return an empty string until a date is set.
        /// </summary>
        public DateTime Date = DateTime.MinValue;
        public int Interim;

        public XsdInterimDate()
        {
        }

        public XsdInterimDate(DateTime date, int interim)
        {
            this.Date = date;
            this.Interim = interim;
        }

        public void SetDate(string value) => Date = (DateTime)RestXsd.ToDateTime(value);

        public void SetInterim(string value) => Interim = (int)RestXsd.ToInt32(value);

        public void FromXml(string parent, string name, string value)
        {
            if (parent == null && name != null)
            {
                if (name == "date") SetDate(value);
                else if (name == "interim") SetInterim(value);
            }
        }

        /// <summary>
        /// With Interim 0 the plain date is returned; Interim 3 adds 30 ms.
        /// </summary>
        public object GetExcelData() => Interim == 0 ? (object)Date : (object)Date.AddMilliseconds(Interim * 10);

        public object GetTableData() => Date.AddMilliseconds(Interim * 10);

        public bool TryChangeExcelFormat(out ExcelType exceltype)
        {
            // A change of format is requested only for a nonzero interim, switching to the interim
            // date format.
            if (Interim == 0)
            {
                exceltype = RestXsd.ExcelDateType;
                return false;
            }
            else
            {
                exceltype = RestXsd.ExcelInterimDateType;
                return true;
            }
        }

        public string GetWadlData()
        {
            // Dates at or below the picker's minimum, which includes the default MinValue, produce
            // an empty string.
            if (Date <= DateTimePicker.MinimumDateTime)
                return "";

            var pre = Date.ToString(mask, CultureInfo.InvariantCulture);
            // Interim 7 gives "07"; values above 99 give three digits, which the length check in
            // ParseQueryProp does not accept.
            var post = Interim.ToString("00");
            return pre + post;
        }

        public object ParseQueryProp(string value)
        {
            // Only exactly 10 characters are parsed; anything else leaves the object as it was.
            // Non-digit input makes ParseExact or int.Parse throw.
            if (value != null && value.Length == 10)
            {
                var datestr = value.Substring(0, 8);
                var interimstr = value.Substring(8, 2);
                Date = DateTime.ParseExact(datestr, mask, CultureInfo.InvariantCulture, DateTimeStyles.None);
                Interim = int.Parse(interimstr);
            }
            return this;
        }
    }
}
