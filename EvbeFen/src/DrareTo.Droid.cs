/// <summary>
/// Defines a family of providers, each with three text properties read from StringTable by fixed
/// numeric id and a fixed list of profile objects passed to AddEntry in its constructor. All but
/// two derive from EcuProvider. StepNested and StepIndexed derive from CommandGroupBase and call
/// Initialize after adding their single entry. StepTyped and StepTypedAlt also override ItemType.
/// No class declares fields: text is fetched again on every property read, and every constructor
/// creates new profile instances, so no two providers share an entry object even when they list the
/// same type.
/// </summary>
internal class StepOpening : EcuProvider {
    /// <summary>
    /// Each text getter calls StringTable.GetString with a constant id on every read; the result is
    /// not stored in the class, so the lookup is repeated each time the property is used.
    /// </summary>
    public override string DisplayName {
        get {
            return StringTable.GetString(46192);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46179);
        }
    }
    /// <summary>
    /// LookupKey comes from the string table like the display text, so the key a caller matches
    /// against is whatever the table holds for this id, not a literal written in the code.
    /// </summary>
    public override string LookupKey {
        get {
            return StringTable.GetString(46226);
        }
    }
    /// <summary>
    /// Six entries go to AddEntry in the order written. Only the first differs from StepFollowing,
    /// whose other five match these type for type and in the same order.
    /// </summary>
    public StepOpening() {
        AddEntry(new EcmProfileWithSegment());
        // Each constructor makes its own TcmProfile, so StepOpening, StepFollowing and StepMiddle
        // each hold a separate instance rather than one shared object.
        AddEntry(new TcmProfile());
        AddEntry(new AuxProfileBasic());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new AuxProfileSimple());
        AddEntry(new AuxProfileTimed());
    }
}
internal class StepFollowing : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46214);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46263);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46244);
        }
    }
    /// <summary>
    /// Apart from GenericProfile in first place, this list repeats StepOpening's. A change meant to
    /// apply to both providers has to be made in both constructors.
    /// </summary>
    public StepFollowing() {
        AddEntry(new GenericProfile());
        AddEntry(new TcmProfile());
        AddEntry(new AuxProfileBasic());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new AuxProfileSimple());
        AddEntry(new AuxProfileTimed());
    }
}
internal class StepMiddle : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(45631);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(45679);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(45371);
        }
    }
    /// <summary>
    /// Eleven entries. As in StepOpening and StepFollowing, TcmProfile sits second, after a first
    /// entry that no other provider here registers.
    /// </summary>
    public StepMiddle() {
        AddEntry(new DrabetixEcmLargeProfile());
        AddEntry(new TcmProfile());
        AddEntry(new AuxProfileStandard());
        AddEntry(new AuxProfileLabeled());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new AuxProfileCompact());
        AddEntry(new AuxProfileSimple());
        // TpmsProfile is also registered by StepBuffered; each of the two providers creates its
        // own instance.
        AddEntry(new TpmsProfile());
        AddEntry(new AuxProfileShort());
        AddEntry(new AuxProfileTimed());
        AddEntry(new AuxProfileExtended());
    }
}
internal class StepSimple : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(45357);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(45420);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(45232);
        }
    }
    /// <summary>
    /// StepSimple and StepRouting each register exactly one profile and differ only in which type
    /// that is: SsmEcmProfile here, SsmEcmAltProfile there.
    /// </summary>
    public StepSimple() {
        AddEntry(new SsmEcmProfile());
    }
}
internal class StepRouting : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(45268);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46948);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47002);
        }
    }
    public StepRouting() {
        AddEntry(new SsmEcmAltProfile());
    }
}
internal class StepPaging : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46995);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47020);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47068);
        }
    }
    /// <summary>
    /// Eight entries. TcmProfile2 and AbsEcuProfile2 are separate types from the TcmProfile used by
    /// the earlier providers, and none of the AuxEcuProfile letters appears in any other list.
    /// </summary>
    public StepPaging() {
        AddEntry(new EcmFullProfile());
        AddEntry(new TcmProfile2());
        AddEntry(new AbsEcuProfile2());
        // The letters are added in the order D, A, B, E, C rather than alphabetically; this is the
        // order in which AddEntry receives them.
        AddEntry(new AuxEcuProfileD());
        AddEntry(new AuxEcuProfileA());
        AddEntry(new AuxEcuProfileB());
        AddEntry(new AuxEcuProfileE());
        AddEntry(new AuxEcuProfileC());
    }
}
internal class StepWindow : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47057);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47075);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46642);
        }
    }
    /// <summary>
    /// StepWindow, StepFiltered and StepGrouped follow one pattern. Each registers only one of
    /// LogReaderProfileA, LogReaderProfileB or LogReaderProfileC respectively.
    /// </summary>
    public StepWindow() {
        AddEntry(new LogReaderProfileA());
    }
}
internal class StepFiltered : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46351);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46393);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46427);
        }
    }
    public StepFiltered() {
        AddEntry(new LogReaderProfileB());
    }
}
internal class StepGrouped : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46456);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46439);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46479);
        }
    }
    public StepGrouped() {
        AddEntry(new LogReaderProfileC());
    }
}
internal class StepSorted : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46465);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46554);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46531);
        }
    }
    /// <summary>
    /// StepSorted and StepLinked split the two CombinedLogProfile forms between them in the same
    /// way, with A here and B in StepLinked.
    /// </summary>
    public StepSorted() {
        AddEntry(new CombinedLogProfileA());
    }
}
internal class StepLinked : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46123);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46163);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47886);
        }
    }
    public StepLinked() {
        AddEntry(new CombinedLogProfileB());
    }
}
internal class StepTagged : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47875);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(48033);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(48122);
        }
    }
    public StepTagged() {
        AddEntry(new EcmProfileC2());
    }
}
internal class StepRecorded : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47811);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47855);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47383);
        }
    }
    public StepRecorded() {
        AddEntry(new GenericObdProfile());
    }
}
internal class StepLogged : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47161);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47139);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47173);
        }
    }
    public StepLogged() {
        AddEntry(new LogParamReadProfile());
    }
}
internal class StepCached : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47299);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47353);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47342);
        }
    }
    public StepCached() {
        AddEntry(new BoschEcmProfile());
    }
}
internal class StepBatched : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(48912);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(49107);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(49099);
        }
    }
    /// <summary>
    /// Paired with StepQueued, which registers LittleEndianAltEcmProfile instead. Apart from their
    /// string ids, the two providers differ only in this one entry.
    /// </summary>
    public StepBatched() {
        AddEntry(new LittleEndianEcmProfile());
    }
}
/// <summary>
/// Derives from CommandGroupBase rather than EcuProvider, which is why its constructor has an extra
/// Initialize step after adding the entry.
/// </summary>
internal class StepNested : CommandGroupBase {
    public override string DisplayName {
        get {
            return StringTable.GetString(48759);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(48745);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(48791);
        }
    }
    public StepNested() {
        AddEntry(new LargeImageProfile());
        // Initialize runs after AddEntry, so it sees LargeImageProfile already registered. Moving
        // it above the AddEntry call would run it before this constructor has added anything.
        Initialize();
    }
}
internal class StepQueued : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(48777);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(48828);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(48837);
        }
    }
    public StepQueued() {
        AddEntry(new LittleEndianAltEcmProfile());
    }
}
internal class StepMapped : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46294);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(46280);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(46321);
        }
    }
    public StepMapped() {
        AddEntry(new CombinedProfile());
    }
}
internal class StepTyped : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(46310);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47919);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47958);
        }
    }
    /// <summary>
    /// Only this class and StepTypedAlt override ItemType, and both return
    /// typeof(SessionProcedureTwo). Every other provider here keeps whatever the base class
    /// reports.
    /// </summary>
    public override System.Type ItemType {
        get {
            return typeof(SessionProcedureTwo);
        }
    }
    /// <summary>
    /// Seventeen entries: one leading profile followed by CalibrationVariant1 through
    /// CalibrationVariant16 in ascending numeric order. Adding a seventeenth variant means editing
    /// both this list and StepTypedAlt's.
    /// </summary>
    public StepTyped() {
        AddEntry(new VolkswagenProfile());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant4());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant16());
    }
}
internal class StepTypedAlt : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47942);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47985);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(48074);
        }
    }
    public override System.Type ItemType {
        get {
            return typeof(SessionProcedureTwo);
        }
    }
    /// <summary>
    /// Same list as StepTyped with AuxLayoutProfile inserted second, giving eighteen entries. The
    /// variant run keeps the same 1 to 16 order, shifted one position later.
    /// </summary>
    public StepTypedAlt() {
        AddEntry(new VolkswagenProfile());
        AddEntry(new AuxLayoutProfile());
        AddEntry(new CalibrationVariant1());
        AddEntry(new CalibrationVariant2());
        AddEntry(new CalibrationVariant3());
        AddEntry(new CalibrationVariant4());
        AddEntry(new CalibrationVariant5());
        AddEntry(new CalibrationVariant6());
        AddEntry(new CalibrationVariant7());
        AddEntry(new CalibrationVariant8());
        AddEntry(new CalibrationVariant9());
        AddEntry(new CalibrationVariant10());
        AddEntry(new CalibrationVariant11());
        AddEntry(new CalibrationVariant12());
        AddEntry(new CalibrationVariant13());
        AddEntry(new CalibrationVariant14());
        AddEntry(new CalibrationVariant15());
        AddEntry(new CalibrationVariant16());
    }
}
internal class StepIndexed : CommandGroupBase {
    public override string DisplayName {
        get {
            return StringTable.GetString(48111);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47630);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47689);
        }
    }
    /// <summary>
    /// Same shape as StepNested, with SmallImageProfile as the single entry in place of
    /// LargeImageProfile.
    /// </summary>
    public StepIndexed() {
        AddEntry(new SmallImageProfile());
        // As in StepNested, Initialize must follow AddEntry so that it runs with SmallImageProfile
        // already registered.
        Initialize();
    }
}
internal class StepBuffered : EcuProvider {
    public override string DisplayName {
        get {
            return StringTable.GetString(47717);
        }
    }
    public override string Summary {
        get {
            return StringTable.GetString(47767);
        }
    }
    public override string LookupKey {
        get {
            return StringTable.GetString(47822);
        }
    }
    /// <summary>
    /// Sixteen entries, led by EcuImageProfile and EcmSegmentProfileWideDual. Unlike StepOpening,
    /// StepFollowing and StepMiddle, this list does not include TcmProfile.
    /// </summary>
    public StepBuffered() {
        AddEntry(new EcuImageProfile());
        AddEntry(new EcmSegmentProfileWideDual());
        AddEntry(new TpmsProfile());
        AddEntry(new AuxProfileChecked());
        AddEntry(new AuxProfileLabeled());
        AddEntry(new AuxProfileFlagged());
        AddEntry(new AuxProfileMasked());
        AddEntry(new AuxProfileCompact());
        AddEntry(new AuxProfileSimple());
        // AuxProfileStandard and AuxStandardProfile on the next line are different types, as are
        // AuxProfileExtended and AuxExtendedProfile below. They are not duplicates, and deleting
        // either one removes a distinct entry.
        AddEntry(new AuxProfileStandard());
        AddEntry(new AuxStandardProfile());
        AddEntry(new AuxAltProfile());
        AddEntry(new AuxExtendedProfile());
        AddEntry(new AuxLegacyProfile());
        AddEntry(new AuxProfileExtended());
        // AuxModuleProfile is added last and appears in no other provider's list.
        AddEntry(new AuxModuleProfile());
    }
}
