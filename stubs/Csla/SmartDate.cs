// Stand-in for CSLA .NET: SmartDate, a date that can be empty. Empty stands for an unset date
// (DBNull in the database, "" as text, DateTime.MinValue as a date). As text a date is written and
// read in the current culture's general format, so the time of day is kept.
using System;
using System.Globalization;

namespace Csla
{
    [Serializable]
    public struct SmartDate
    {
        private readonly DateTime _date;
        private readonly bool _hasValue;

        public SmartDate(DateTime value)
        {
            _date = value;
            _hasValue = value != DateTime.MinValue;
        }

        public bool IsEmpty
        {
            get { return !_hasValue; }
        }

        public DateTime Date
        {
            get { return _hasValue ? _date : DateTime.MinValue; }
        }

        public object DBValue
        {
            get { return _hasValue ? (object)_date : DBNull.Value; }
        }

        public string Text
        {
            get { return _hasValue ? _date.ToString("G", CultureInfo.CurrentCulture) : string.Empty; }
        }

        public override string ToString()
        {
            return Text;
        }

        internal static SmartDate Parse(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? new SmartDate() : new SmartDate(DateTime.Parse(text, CultureInfo.CurrentCulture));
        }

        public static implicit operator SmartDate(DateTime value)
        {
            return new SmartDate(value);
        }

        public static implicit operator SmartDate(DateTime? value)
        {
            return value.HasValue ? new SmartDate(value.Value) : new SmartDate();
        }

        public static implicit operator DateTime(SmartDate value)
        {
            return value.Date;
        }
    }
}
