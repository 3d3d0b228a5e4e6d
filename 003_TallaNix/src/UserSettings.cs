namespace TallaNix
{
    /// <summary>
    /// Holds the user type and the main grid display settings. MainGridSettings derives the string
    /// TimeFormat from TimeFormatMajorPart and ShowMillisec in Proceed. Setting either property
    /// does not update TimeFormat, so callers must call Proceed after changing them. The
    /// constructor sets the defaults: all times visible, the full year-first format and
    /// milliseconds shown.
    /// </summary>
    public class UserSettings
    {
        public UserType UserType { get; set; }
        /// <summary>
        /// The instance is created once by the constructor, and callers change its properties
        /// rather than replace it.
        /// </summary>
        public MainGridSettings MainGridSettings { get; private set; }

        public UserSettings()
        {
            UserType = UserType.Consumer;
            MainGridSettings = new MainGridSettings();
        }
    }

    public class MainGridSettings
    {
        /// <summary>
        /// true - Показывать время измерения значения.
        /// </summary>
        public bool UpdateTimeVisibility { get; set; }

        /// <summary>
        /// true - Показывать время фиксации передачи значения с КП в программу.
        /// </summary>
        public bool ChangeTimeVisibility { get; set; }

        /// <summary>
        /// Формат вывода времени.
        /// </summary>
        public TimeFormatMajorPart TimeFormatMajorPart { get; set; }

        public bool ShowMillisec { get; set; }

        /// <summary>
        /// Формат вывода времени строкой.
        /// </summary>
        public string TimeFormat { get; private set; }

        public MainGridSettings()
        {
            UpdateTimeVisibility = true;
            ChangeTimeVisibility = true;
            this.TimeFormatMajorPart = TimeFormatMajorPart.Year;
            ShowMillisec = true;

            Proceed();
        }

        /// <summary>
        /// Example: Day with ShowMillisec gives "dd HH:mm:ss.fff". An enum value not listed falls
        /// into the default branch and gets the Year format.
        /// </summary>
        public void Proceed()
        {
            switch (this.TimeFormatMajorPart)
            {
                case TimeFormatMajorPart.Year:
                default:
                    TimeFormat = "yyyy.MM.dd HH:mm:ss";
                    break;
                case TimeFormatMajorPart.Month:
                    TimeFormat = "MM.dd HH:mm:ss";
                    break;
                case TimeFormatMajorPart.Day:
                    TimeFormat = "dd HH:mm:ss";
                    break;
                case TimeFormatMajorPart.Hour:
                    TimeFormat = "HH:mm:ss";
                    break;
            }

            if (ShowMillisec)
                TimeFormat += ".fff";
        }
    }
}
