/*
 * Identifies a point by ChannelNum, RtuNum and PointNum plus an object name and class number. Each
 * of the three subclasses fixes TagType. That type feeds FullTagId alongside the same three
 * numbers.
 */
using SSH.Eula.TmsClient.HiLevel;
using TallaNix.MetaData;
using TagType = TallaNix.MetaData.TagType;

namespace TallaNix.Data
{
  public abstract class Tag
  {
    public int ChannelNum { get; set; }
    public int RtuNum { get; set; }
    public int PointNum { get; set; }
    public string ObjectName { get; set; }
    public int ClassNum { get; set; }

    public uint TagId
    {
      // Recomputed on every read, so changing any number changes the id at once.
      get { return Utils.ToTagId(ChannelNum, RtuNum, PointNum); }
    }

    public string ChRtuPoint
    {
      // For channel 1, RtuNum 2, point 3 this yields "1:2:3".
      get { return string.Format("{0}:{1}:{2}", ChannelNum, RtuNum, PointNum); }
    }

    public FullTagId FullTagId
    {
      get { return new FullTagId(Utils.ToTagType(TagType), ChannelNum, RtuNum, PointNum); }
    }

    public abstract TagType TagType { get; }
  }

  public class Status : Tag
  {
    public override TagType TagType
    {
      get { return TagType.Status; }
    }
  }

  public class Analog : Tag
  {
    public override TagType TagType
    {
      get { return TagType.Analog; }
    }
  }

  public class Accum : Tag
  {
    public override TagType TagType
    {
      get { return TagType.Accum; }
    }
  }
}
