/*
 * Defines the three concrete tag kinds; each fixes its TagType and points back to the matching
 * collection on its owning Rtu.
 */
using TallaNix.MetaData;

namespace TallaNix.Data
{
  #region class Status
  public
    class Status : Tag
  {
    public Status(Rtu rtu)
      : base(rtu)
    { }

    #region PUBLIC
    public override TallaNix.MetaData.TagType TagType { get { return TallaNix.MetaData.TagType.Status; } }

    /// <summary>
    /// Returns the Rtu's current StatusCollection without creating it, so this is null for a Status
    /// built directly before any Status was added to that Rtu.
    /// </summary>
    public override TagCollection TagCollection()
    {
      return Rtu.StatusCollection;
    }
    #endregion PUBLIC
  }
  #endregion class Status

  #region class Analog
  public
    class Analog : Tag
  {
    public Analog(Rtu rtu)
      : base(rtu)
    { }

    #region PUBLIC
    public override TallaNix.MetaData.TagType TagType { get { return TallaNix.MetaData.TagType.Analog; } }

    public override TagCollection TagCollection()
    {
      return Rtu.AnalogCollection;
    }
    #endregion PUBLIC
  }
  #endregion class Analog

  #region class Accum
  public
    class Accum : Tag
  {
    public Accum(Rtu rtu)
      : base(rtu)
    { }

    #region PUBLIC
    public override TallaNix.MetaData.TagType TagType { get { return TallaNix.MetaData.TagType.Accum; } }

    public override TagCollection TagCollection()
    {
      return Rtu.AccumCollection;
    }
    #endregion PUBLIC
  }
  #endregion class Accum
}
