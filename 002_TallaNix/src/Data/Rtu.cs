/*
 * Holds one RTU under its parent Channel and keeps three keyed tag collections, one per TagType,
 * each created only when first needed. The Add methods build a tag owned by this RTU, set its
 * point number, make sure the matching collection exists and store the tag under that number. The
 * lookups (TryGetTagCollection, Contains, Find) never create a collection, so before any tag of a
 * type is added they report null or false. An unknown TagType makes EnsureTagCollection and AddTag
 * throw, while the lookups return null or false.
 */
using TallaNix.MetaData;
using SSH.Eula.Util;

namespace TallaNix.Data
{
  #region class Rtu
  public
    class Rtu
  {
    #region PRIVATE
    private Channel _channel;
    private int _num;
    private string _rtuName;
    private StatusCollection _statusCollection;
    private AnalogCollection _analogCollection;
    private AccumCollection _accumCollection; 
    #endregion Members

    /// <summary>
    /// The channel is stored as given; Tag.ChannelNum, TagId and FullTagId later read Channel.Num
    /// through it.
    /// </summary>
    public Rtu(Channel channel)
    {
      this.Channel = channel;
    }

    #region PUBLIC
    public Channel Channel
    {
      get { return _channel; }
      private set { _channel = value; }
    }
    public int Num
    {
      get { return _num; }
      set { _num = value; }
    }
    public string RtuName
    {
      get { return _rtuName; }
      set { _rtuName = value; }
    }
    /// <summary>
    /// The setter is public, so a caller can replace or clear this collection; the Ensure methods
    /// create a new one only when it is null.
    /// </summary>
    public StatusCollection StatusCollection
    {
      get { return _statusCollection; }
      set { _statusCollection = value; }
    }
    public AnalogCollection AnalogCollection
    {
      get { return _analogCollection; }
      set { _analogCollection = value; }
    }
    public AccumCollection AccumCollection
    {
      get { return _accumCollection; }
      set { _accumCollection = value; }
    }

    /// <summary>
    /// Unlike TryGetTagCollection, this creates the collection if it is absent, so for the three
    /// known types the result is never null.
    /// </summary>
    public TagCollection EnsureTagCollection(TagType tagType)
    {
      switch (tagType)
      {
        case TagType.Status:
          return EnsureStatusCollection();
        case TagType.Analog:
          return EnsureAnalogCollection();
        case TagType.Accum:
          return EnsureAccumCollection();
      }

      throw new GeneralException("ERROR");
    }

    private StatusCollection EnsureStatusCollection()
    {
      // Assigning through the property inside the conditional both stores the new collection and
      // returns it, so later calls get the same instance.
      return (null != StatusCollection)
        ? StatusCollection
        : StatusCollection = new StatusCollection(this);
    }

    private AnalogCollection EnsureAnalogCollection()
    {
      return (null != AnalogCollection)
        ? AnalogCollection
        : AnalogCollection = new AnalogCollection(this);
    }

    private AccumCollection EnsureAccumCollection()
    {
      return (null != AccumCollection)
        ? AccumCollection
        : AccumCollection = new AccumCollection(this);
    }

    /// <summary>
    /// Returns null both for an unknown type and for a known type with no collection yet, since
    /// nothing is created here.
    /// </summary>
    public TagCollection TryGetTagCollection(TagType tagType)
    {
      switch (tagType)
      {
        case TagType.Status:
          return StatusCollection;
        case TagType.Analog:
          return AnalogCollection;
        case TagType.Accum:
          return AccumCollection;
      }

      return null;
    }

    #region private AddTag(Tag tag)
    /// <summary>
    /// These overloads take an already built tag; the public int overloads below create the tag
    /// first, and C# picks between them by argument type.
    /// </summary>
    private void AddStatus(Status tag)
    {
      EnsureStatusCollection();
      // The key is the tag's Num, so the point number must be set before this call.
      StatusCollection.Add(tag.Num, tag);
    }

    private void AddAnalog(Analog tag)
    {
      EnsureAnalogCollection();
      AnalogCollection.Add(tag.Num, tag);
    }

    private void AddAccum(Accum tag)
    {
      EnsureAccumCollection();
      AccumCollection.Add(tag.Num, tag);
    }
    #endregion

    #region private CreateTag()
    private Status CreateStatus()
    {
      return new Status(this);
    }

    private Analog CreateAnalog()
    {
      return new Analog(this);
    }

    private Accum CreateAccum()
    {
      return new Accum(this);
    }
    #endregion

    /// <summary>
    /// For example, AddTag(TagType.Analog, 7) creates an Analog owned by this RTU, sets Num to 7,
    /// creates AnalogCollection if needed and stores the tag under key 7.
    /// </summary>
    public Tag AddTag(TagType tagType, int pointNum)
    {
      switch (tagType)
      {
        case TagType.Status:
          return AddStatus(pointNum);
        case TagType.Analog:
          return AddAnalog(pointNum);
        case TagType.Accum:
          return AddAccum(pointNum);
      }

      throw new GeneralException("ERROR");
    }

    public Status AddStatus(int pointNum)
    {
      Status tag = CreateStatus();
      tag.Num = pointNum;
      AddStatus(tag);

      return tag;
    }

    public Analog AddAnalog(int pointNum)
    {
      Analog tag = CreateAnalog();
      tag.Num = pointNum;
      AddAnalog(tag);

      return tag;
    }

    public Accum AddAccum(int pointNum)
    {
      Accum tag = CreateAccum();
      tag.Num = pointNum;
      AddAccum(tag);

      return tag;
    }

    public bool ContainsStatus(int pointNum)
    {
      return (null != this.StatusCollection)
        ? StatusCollection.ContainsKey(pointNum)
        : false;
    }

    public bool ContainsAnalog(int pointNum)
    {
      return (null != this.AnalogCollection)
        ? AnalogCollection.ContainsKey(pointNum)
        : false;
    }

    public bool ContainsAccum(int pointNum)
    {
      return (null != this.AccumCollection)
        ? AccumCollection.ContainsKey(pointNum)
        : false;
    }

    public bool ContainsTag(TagType tagType, int pointNum)
    {
      switch (tagType)
      {
        case TagType.Status:
          return ContainsStatus(pointNum);
        case TagType.Analog:
          return ContainsAnalog(pointNum);
        case TagType.Accum:
          return ContainsAccum(pointNum);
      }

      return false;
    }

    public Tag FindTag(TagType tagType, int pointNum)
    {
      switch (tagType)
      {
        case TagType.Status:
          return FindStatus(pointNum);
        case TagType.Analog:
          return FindAnalog(pointNum);
        case TagType.Accum:
          return FindAccum(pointNum);
      }

      return null;
    }

    public Status FindStatus(int pointNum)
    {
      // A missing collection means no Status was added yet, so the lookup is skipped rather than
      // dereferencing null.
      if (null == this.StatusCollection)
        return null;

      Tag tag;
      // The collection hands back a Tag, so the cast narrows it; AddStatus stores Status instances
      // here, which is what the cast relies on.
      return (StatusCollection.TryGetValue(pointNum, out tag))
        ? (Status)tag
        : null;
    }

    public Analog FindAnalog(int pointNum)
    {
      if (null == this.AnalogCollection)
        return null;

      Tag tag;
      return (AnalogCollection.TryGetValue(pointNum, out tag))
        ? (Analog)tag
        : null;
    }

    public Accum FindAccum(int pointNum)
    {
      if (null == this.AccumCollection)
        return null;

      Tag tag;
      return (AccumCollection.TryGetValue(pointNum, out tag))
        ? (Accum)tag
        : null;
    }
    #endregion PUBLIC

  }
  #endregion Rtu
}
