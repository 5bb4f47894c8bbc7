namespace Assets.Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
    using System;
    using System.Globalization;

    using QuavaVex.Services.SoftwareUpdate;

    /// <summary>
    /// Older firmware that reports only the date and time it was built.
    /// </summary>
    public class DateBasedFirmwareVersion : FirmwareVersion
    {
        public DateTime Date { get; }

        public override string PresentableString => Date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

        public DateBasedFirmwareVersion(DateTime date)
        {
            Date = date;
        }

        /// <summary>
        /// Reads the firmware's __DATE__ followed by __TIME__, e.g. "Aug 25 202114:03:51". __DATE__ pads a day
        /// below 10 with a space ("Aug  5 2021").
        /// </summary>
        public static DateBasedFirmwareVersion FromSTMDateTimeMacro(string dateTimeMacro)
        {
            var text = dateTimeMacro.Trim('\0', ' ');
            var date = DateTime.ParseExact(text.Substring(0, 11).Replace("  ", " 0"), "MMM dd yyyy", CultureInfo.InvariantCulture);
            if (TimeSpan.TryParse(text.Substring(11).Trim(), CultureInfo.InvariantCulture, out var time))
            {
                date += time;
            }

            return new DateBasedFirmwareVersion(date);
        }

        /// <summary>
        /// Reads the date of the newest firmware from the online file; null if the text is no date.
        /// </summary>
        public static DateBasedFirmwareVersion FromOnlineFile(string fileContent)
        {
            if (fileContent == null || !DateTime.TryParse(fileContent.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return null;
            }

            return new DateBasedFirmwareVersion(date);
        }

        /// <summary>
        /// Built on an earlier day than the online firmware is OutDated, the same day is Official, later is Beta.
        /// </summary>
        public UpdateState CompareAndSetUpdateState(DateBasedFirmwareVersion onlineVersion)
        {
            int comparison = Date.Date.CompareTo(onlineVersion.Date.Date);
            UpdateState = comparison < 0 ? UpdateState.OutDated : comparison == 0 ? UpdateState.Official : UpdateState.Beta;
            return UpdateState;
        }
    }
}
