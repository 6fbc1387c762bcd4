/// <summary>
/// Wraps a ValueEntry and resolves its display name and unit through LogFiles.DescribeFile on the
/// first read of Name, Unit or UsedFallbackUnit, then caches them.
/// </summary>
class ParameterItem
{
   bool loaded;
   readonly ValueEntry info;
   bool usedFallbackUnit;
   string name;
   string unit;

   public ValueEntry Info
   {
      get { return info; }
   }

   public bool UsedFallbackUnit
   {
      get
      {
         EnsureLoaded();
         return usedFallbackUnit;
      }
   }

   public string Name
   {
      get
      {
         EnsureLoaded();
         return name;
      }
   }

   public string Unit
   {
      get
      {
         EnsureLoaded();
         return unit;
      }
   }

   public ParameterItem(ValueEntry info)
   {
      this.info = info;
   }

   void EnsureLoaded()
   {
      if(loaded)
      {
         return;
      }

      LogFiles.DescribeFile(Info, out name, out unit);
      // With no unit returned, a string-table entry stands in and UsedFallbackUnit records it.
      if(unit == null)
      {
         unit = StringTable.GetString(65868);
         usedFallbackUnit = true;
      }
      loaded = true;
   }
}
