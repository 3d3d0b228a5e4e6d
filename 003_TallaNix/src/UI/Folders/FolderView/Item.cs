/*
 * Row object for a folder view grid. It wraps a FolderItem and its Tag, holds the latest value and
 * status flags assigned from outside, and derives display strings for flags and times. Times use
 * the format from the user's main grid settings.
 */
using System;
using System.Collections.Generic;
using TallaNix.Data;
using TallaNix.UI.Sevices;
using TallaNix.MetaData;
using SSH.Eula.TmsClient.HiLevel;

namespace TallaNix.UI.Folders.FolderView
{
  public class Item
  {
    private readonly AppInfrastructure _infr;
    private readonly Controller _controller;
    private readonly FolderItem _folderItem;
    private readonly Tag _tag;

    public Item(Controller controller, FolderItem folderItem)
    {
      // Time strings read the shared AppInfrastructure settings on each access.
      _infr = AppInfrastructure.Instance;
      _controller = controller;
      _folderItem = folderItem;
      _tag = folderItem.Tag;
    }

    public string ValueString { get; set; }
    public DateTime RemoteTime { get; set; }
    public DateTime LocalTime { get; set; }
    public bool IsError { get; set; }
    public bool IsUnreliableHdw { get; set; }
    public bool IsUnreliableManu { get; set; }
    public bool IsManuallySet { get; set; }
    public object TagValue { get; set; }
    public string Unit { get; set; }
    public int Precision { get; set; }

    public FullTagId FullTagId
    {
      get { return _folderItem.FullTagId; }
    }

    public string TagTypeString
    {
      get { return Utils.GetShortName(_folderItem.TagType);  }
    }

    public string ObjectName
    {
      // The FolderItem may carry no Tag; the name is then null.
      get { return _tag != null ? _tag.ObjectName : null; }
    }

    public string FlagsString
    {
      get
      {
        // Checked in priority order: an error hides unreliability, and any of the first three
        // hides the manual label.
        if (IsError)
          return "ОШИБКА";

        if (IsUnreliableHdw)
          return "Недостоверность(Апп)";

        if (IsUnreliableManu)
          return "Недостоверность(Руч)";

        var labels = new List<string>();

        if (IsManuallySet)
          labels.Add("Руч");

        // Gives null rather than an empty string when no label applies; with only IsManuallySet it
        // returns "Руч".
        return labels.Count == 0 ? null : string.Join("+", labels.ToArray());
      }
    }

    public string UpdateTimeString
    {
      get
      {
        var dt = RemoteTime;
        // Zero ticks, the default DateTime, means no time was set and yields null.
        return dt.Ticks == 0 ? null : dt.ToString(_infr.UserSettings.MainGridSettings.TimeFormat);
      }
    }

    public string ChangeTimeString
    {
      get
      {
        var dt = LocalTime;
        return dt.Ticks == 0 ? null : dt.ToString(_infr.UserSettings.MainGridSettings.TimeFormat);
      }
    }
  } 
}
