/*
 * Holds which captions and columns an export includes. The constructor turns every flag on, so a
 * fresh instance exports everything.
 */
namespace TallaNix
{
	public class ExportSettings
	{
		public bool IncludeCaptions { get; set; }
		public bool IncludeTagIdColumn { get; set; }
		public bool IncludeTagTypeColumn { get; set; }
		public bool IncludeObjectNameColumn { get; set; }
		public bool IncludeValueStringColumn { get; set; }
		public bool IncludeUnitColumn { get; set; }
		public bool IncludeFlagsStringColumn { get; set; }
		public bool IncludeUpdateTimeStringColumn { get; set; }
		public bool IncludeChangeTimeStringColumn { get; set; }

		/// <summary>
		/// All flags default to true; callers clear the ones they do not want.
		/// </summary>
		public ExportSettings ()
		{
			IncludeCaptions = true;
			IncludeTagIdColumn = true;
			IncludeTagTypeColumn = true;
			IncludeObjectNameColumn = true;
			IncludeValueStringColumn = true;
			IncludeUnitColumn = true;
			IncludeFlagsStringColumn = true;
			IncludeUpdateTimeStringColumn = true;
			IncludeChangeTimeStringColumn = true;
		}
	}
}
