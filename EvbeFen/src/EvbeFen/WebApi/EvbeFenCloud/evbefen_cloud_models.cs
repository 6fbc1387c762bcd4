/*
 * Plain data holders made of private fields with get/set properties and no logic. FlashFile
 * carries an id, a creation time, a name and a hash, and EcuInfo carries a type, a CalId string
 * and two ROM-dump flags.
 */
using System;

namespace EvbeFen.WebApi.EvbeFenCloud {
  public class FlashFile {
    private int id;
    /// <summary>
    /// DateTime is a value type, so Created is DateTime.MinValue until it is set.
    /// </summary>
    private DateTime created;
    private string name;
    private string hash;

    public int Id {
      get { return this.id; }
      set { this.id = value; }
    }

    public DateTime Created {
      get { return this.created; }
      set { this.created = value; }
    }

    public string Name {
      get { return this.name; }
      set { this.name = value; }
    }

    public string Hash {
      get { return this.hash; }
      set { this.hash = value; }
    }
  }

  public class EcuInfo {
    private string type;
    private string calId;
    /// <summary>
    /// The two flags are set independently, and nothing here links RomDumpRequired to CanDumpRom.
    /// </summary>
    private bool romDumpRequired;
    private bool canDumpRom;

    public string Type {
      get { return this.type; }
      set { this.type = value; }
    }

    public string CalId {
      get { return this.calId; }
      set { this.calId = value; }
    }

    public bool RomDumpRequired {
      get { return this.romDumpRequired; }
      set { this.romDumpRequired = value; }
    }

    public bool CanDumpRom {
      get { return this.canDumpRom; }
      set { this.canDumpRom = value; }
    }
  }
}
