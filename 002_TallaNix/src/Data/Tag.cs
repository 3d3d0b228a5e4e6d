/*
 * Base for a point on an RTU: it stores the point number, object name and class number, and
 * derives its identifiers from the owning Rtu and that Rtu's Channel. Subclasses supply the
 * TagType and the collection they belong to.
 */
using TallaNix.MetaData;

namespace TallaNix.Data
{
  #region class Tag
  public
    abstract class Tag
  {
    #region PRIVATE
    private int _num;
    private string _objectName;
    private int _classNum;
    private bool _isDisposed;
    private Rtu _rtu; 
    #endregion Members

    #region PROTECTED
    protected Tag(Rtu rtu)
    {
      this.Rtu = rtu;
    }
    #endregion PROTECTED

    #region PUBLIC
    public abstract TagType TagType { get; }
    public abstract TagCollection TagCollection();

    public bool IsDisposed
    {
      get { return _isDisposed; }
      private set { _isDisposed = value; }
    }

    public Rtu Rtu
    {
      get { return _rtu; }
      private set { _rtu = value; }
    }

    public int Num
    {
      get { return _num; }
      set { _num = value; }
    }

    /// <summary>
    /// Reads through Rtu and Rtu.Channel, so both must be non-null whenever this, RtuNum, TagId,
    /// ChRtuPoint or FullTagId is used.
    /// </summary>
    public int ChannelNum
    {
      get { return Rtu.Channel.Num; }
    }
    public int RtuNum
    {
      get { return Rtu.Num; }
    }
    public uint TagId
    {
      get { return Utils.ToTagId(Rtu.Channel.Num, Rtu.Num, Num); }
    }

    public string ObjectName
    {
      get { return _objectName; }
      set { _objectName = value; }
    }

    public int ClassNum
    {
      get { return _classNum; }
      set { _classNum = value; }
    }

    /// <summary>
    /// For channel 2, RTU 5 and point 17 this yields "2:5:17".
    /// </summary>
    public string ChRtuPoint
    {
      get { return string.Format("{0}:{1}:{2}", ChannelNum, RtuNum, Num); }
    }

    public SSH.Eula.TmsClient.HiLevel.FullTagId FullTagId
    {
      get
      {
        return new SSH.Eula.TmsClient.HiLevel.FullTagId(
          Utils.ToTagType(TagType),
          ChannelNum, RtuNum, Num
          );
      }
    }

    #endregion PUBLIC

  }
  #endregion Tag
}
