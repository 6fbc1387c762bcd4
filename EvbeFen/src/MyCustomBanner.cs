	/// <summary>
	/// Thirteen profile classes hand fixed data to AuxProfileBase2 through overrides. Each supplies
	/// three name strings, looked up in ResourceText by numeric id, and two TransferOptions built
	/// by AuxProfileBase2.CreateAddressRange from a pair of numbers. The classes differ only in
	/// those ids and numbers. In every class the primary pair's second number is 106 above its
	/// first. The fallback pair keeps that same second number but starts at 1792, so it begins at
	/// or below the primary pair. Both layouts are built once per instance in readonly fields, and
	/// the properties return them unchanged.
	/// </summary>
	internal class ScriptProfileOne : AuxProfileBase2
	{
        /// <summary>
        /// These name properties are expression-bodied, so each read calls ResourceText.GetString
        /// again instead of caching a value. Callers see whatever GetString returns at the moment
        /// of the read.
        /// </summary>
        public override string DisplayName  => ResourceText.GetString(48183 );
        public override string ShortName  => ResourceText.GetString(48156 );
        public override string FamilyName => ResourceText.GetString(48133 );
        /// <summary>
        /// Returns the same TransferOptions object on every read, because the backing field is
        /// readonly and is set once by its initializer.
        /// </summary>
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// C# runs instance field initializers before the base class constructor, so this field is
        /// already set even if AuxProfileBase2's constructor reads MemoryLayout through this
        /// override. The width here is 1968 - 1862 = 106, the same width every primary layout in
        /// this file uses.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1862,1968);
        /// <summary>
        /// Shares the end value 1968 with the primary layout but starts at 1792, giving a span of
        /// 176 instead of 106. The extra 70 at the low end is 1862 - 1792. Every class here keeps
        /// the two end values equal, so edit them together.
        /// </summary>
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1968);
    }
	/// <summary>
	/// Same structure as ScriptProfileOne; only the resource ids and the range numbers change.
	/// </summary>
	internal class ScriptProfileTwo : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(48625 );
        public override string ShortName  => ResourceText.GetString(48612 );
        public override string FamilyName => ResourceText.GetString(48587 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1806,1912);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1912);
    }
	internal class ScriptProfileThree : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(48581 );
        public override string ShortName  => ResourceText.GetString(48558 );
        public override string FamilyName => ResourceText.GetString(48525 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// This is the lowest primary start in the file, 1802. Its fallback therefore runs from
        /// 1792 to 1908, the narrowest fallback span at 116.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1802,1908);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1908);
    }
	internal class ScriptProfileFour : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(48511 );
        public override string ShortName  => ResourceText.GetString(48486 );
        public override string FamilyName => ResourceText.GetString(48449 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// 1985 - 1879 = 106. The fallback from 1792 to 1985 spans 193, adding 87 below the primary
        /// start.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1879,1985);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1985);
    }
	internal class ScriptProfileFive : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(48447 );
        public override string ShortName  => ResourceText.GetString(48417 );
        public override string FamilyName => ResourceText.GetString(48403 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1813,1919);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1919);
    }
	internal class ScriptProfileSix : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(48392 );
        public override string ShortName  => ResourceText.GetString(41715 );
        public override string FamilyName => ResourceText.GetString(41693 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// 1910 - 1804 = 106. The fallback adds only 1804 - 1792 = 12 at the low end.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1804,1910);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1910);
    }
	internal class ScriptProfileSeven : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41674 );
        public override string ShortName  => ResourceText.GetString(41641 );
        public override string FamilyName => ResourceText.GetString(41622 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1807,1913);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1913);
    }
	internal class ScriptProfileEight : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41594 );
        public override string ShortName  => ResourceText.GetString(41572 );
        public override string FamilyName => ResourceText.GetString(41536 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1866,1972);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1972);
    }
	internal class ScriptProfileNine : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41523 );
        public override string ShortName  => ResourceText.GetString(41502 );
        public override string FamilyName => ResourceText.GetString(41983 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// 1916 - 1810 = 106. The fallback from 1792 to 1916 spans 124.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1810,1916);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1916);
    }
	internal class ScriptProfileTen : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41955 );
        public override string ShortName  => ResourceText.GetString(41934 );
        public override string FamilyName => ResourceText.GetString(41903 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1867,1973);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1973);
    }
	internal class ScriptProfileEleven : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41875 );
        public override string ShortName  => ResourceText.GetString(41856 );
        public override string FamilyName => ResourceText.GetString(41841 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// 1982 - 1876 = 106. The fallback adds 84 below the primary start, for a span of 190.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1876,1982);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1982);
    }
	internal class ScriptProfileTwelve : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41845 );
        public override string ShortName  => ResourceText.GetString(41822 );
        public override string FamilyName => ResourceText.GetString(41786 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// This class has the highest numbers in the file: 2013 - 1907 = 106. Its fallback from
        /// 1792 to 2013 spans 221, the widest here.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1907,2013);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,2013);
    }
	internal class ScriptProfileThirteen : AuxProfileBase2
	{
        public override string DisplayName  => ResourceText.GetString(41773 );
        public override string ShortName  => ResourceText.GetString(41746 );
        public override string FamilyName => ResourceText.GetString(41210 );
        public override TransferOptions MemoryLayout  => memoryLayout;
        public override TransferOptions FallbackMemoryLayout  => fallbackMemoryLayout;
        /// <summary>
        /// 1926 - 1820 = 106. The fallback from 1792 to 1926 spans 134, adding 28 below the primary
        /// start.
        /// </summary>
        readonly TransferOptions memoryLayout  = AuxProfileBase2.CreateAddressRange(1820,1926);
        readonly TransferOptions fallbackMemoryLayout = AuxProfileBase2.CreateAddressRange(1792,1926);
    }
