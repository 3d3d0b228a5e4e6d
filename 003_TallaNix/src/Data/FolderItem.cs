/*
 * Describes one point placed in a folder by its tag type and its channel, RTU and point numbers.
 * The FullTagId is built once from these in the constructor. Tag stays null until
 * Folder.EnsureLocalTags resolves it, and ObjectName returns null until then.
 */
using SSH.Eula.TmsClient.HiLevel;
using TallaNix.MetaData;
using TagType = TallaNix.MetaData.TagType;

namespace TallaNix.Data
{
	public class FolderItem
	{
		private Tag _tag;
		private FullTagId _fullTagId;

		public TagType TagType { get; private set; }
		public int ChannelNum { get; private set; }
		public int RtuNum { get; private set; }
		public int PointNum { get; private set; }
		public string Alias { get; set; }
		internal bool TagDone { get; set; }
		
		public Tag Tag
		{
			get { return _tag; }
			internal set
			{
				_tag = value;
			}
		}


		public FolderItem(TagType tagType, int channelNum, int rtuNum, int pointNum)
		{
			TagType = tagType;
			ChannelNum = channelNum;
			RtuNum = rtuNum;
			PointNum = pointNum;
			_fullTagId = new FullTagId(Utils.ToTagType(TagType), ChannelNum, RtuNum, PointNum);
		}


		public FullTagId FullTagId
		{
			get { return _fullTagId; }
		}
		public string ObjectName
		{
			get
			{
				return _tag != null ? _tag.ObjectName : null;
			}
		}
	}
}
