using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.Data
{
	/// <summary>
	/// A folder entry: the point it shows, or none, and its alias. The grid shows the point's
	/// address and name.
	/// </summary>
	public class FolderItem
	{
		private string _alias;

		internal FolderItem(Tag tag, string alias)
		{
			Tag = tag;
			_alias = alias;
		}

		public Tag Tag { get; internal set; }

		public string Alias
		{
			get { return _alias; }
			set
			{
				_alias = value;
				AppInfrastructure.Instance.SetModified();
			}
		}

		public FullTagId FullTagId
		{
			get { return Tag != null ? Tag.FullTagId : null; }
		}

		public string ObjectName
		{
			get { return Tag != null ? Tag.ObjectName : null; }
		}
	}
}
