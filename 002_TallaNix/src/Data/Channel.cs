/*
 * Represents a channel that owns its RTUs keyed by RTU number. AddRtu builds each Rtu with a
 * back-reference to this channel and stores it, and TryGetRtu looks one up by number.
 */
namespace TallaNix.Data
{
  #region class Channel
  public
    class Channel
  {
    #region PRIVATE
    private int _num;
    private string _channelName;
    private RtuCollection _rtuCollection;
    #endregion Members

    public Channel()
    {
      // The setter is private and only called here, so every channel starts with a non-null, empty
      // RtuCollection for AddRtu to fill.
      this.RtuCollection = new RtuCollection();
    }

    #region PUBLIC
    public int Num
    {
      get { return _num; }
      set { _num = value; }
    }
    public string ChannelName
    {
      get { return _channelName; }
      set { _channelName = value; }
    }
    public RtuCollection RtuCollection
    {
      get { return _rtuCollection; }
      private set { _rtuCollection = value; }
    }

    public Rtu AddRtu(int rtuNum, string rtuName)
    {
      // The Rtu gets this channel as its parent, which tags later follow to read the channel
      // number.
      Rtu rtu = new Rtu(this);
      rtu.Num = rtuNum;
      rtu.RtuName = rtuName;
      // The key is the RTU number passed in, the same value stored on rtu.Num.
      RtuCollection.Add(rtuNum, rtu);

      return rtu;
    }

    public bool TryGetRtu(int rtuNum, out Rtu rtu)
    {
      rtu = null;

      return (null != RtuCollection) 
        ? RtuCollection.TryGetValue(rtuNum, out rtu)
        : false;
    }
    #endregion PUBLIC

  }
  #endregion Channel
}
