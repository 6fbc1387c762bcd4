/*
 * Constructor adds one calibration entry first, then runs a dispatch loop over five int registers
 * and a step number that adds further profiles at step 11. Steps 0–3 XOR a register with a fixed
 * mask, step 4 XORs hub and routes on it, and step 7 routes on branch and route. Steps 5, 6, 8, 10
 * and 12 load registers from helper methods, so the entries added depend on their results. The
 * constructor returns only when step 11 sees state 188.
 */
using System.Text;

/// <summary>
/// Category that registers a Drabetix engine calibration followed by auxiliary, TCM and TPMS
/// profiles.
/// </summary>
class FileCommandGroup : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(41631);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(41256);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(41337);
        }
    }

    public FileCommandGroup()
    {
        AddEntry(new EcmDrabetixCalibration());
        int state = 0;
        int route = 0;
        int branch = 0;
        int selector = 0;
        int hub = 0;
        // Step 12 loads state first. route -2 becomes -2 ^ 170 = -172 at step 1, which step 7 maps
        // to step 0 when branch is 178.
        int step = 12;

        while (true)
        {
            switch (step)
            {
                // XOR with 172 turns the value set after each entry into the next case: 21 after
                // AuxProfileStandard becomes 185 (AuxProfileLabeled), unless step 12 reloads state
                // first.
                case 0:
                    state ^= 172;
                    step = 10;
                    continue;

                case 1:
                    route ^= 170;
                    step = 8;
                    continue;

                case 2:
                    branch ^= 174;
                    step = 6;
                    continue;

                case 3:
                    selector ^= 172;
                    step = 5;
                    continue;

                case 4:
                    hub ^= 174;

                    // 170 defers to selector (172 → step 7, 173 → step 8, 174 → step 2), 171 goes
                    // to step 6 and 172 to step 3; any other value reloads hub at step 5.
                    switch (hub)
                    {
                        case 170:
                            switch (selector)
                            {
                                case 172:
                                    step = 7;
                                    continue;

                                case 173:
                                    step = 8;
                                    continue;

                                case 174:
                                    step = 2;
                                    continue;
                            }

                            // 5 ^ 174 = 171 on the repeated step 4, which sends control to step 6.
                            hub = 5;
                            continue;

                        case 171:
                            step = 6;
                            continue;

                        case 172:
                            step = 3;
                            continue;
                    }

                    step = 5;
                    continue;

                case 5:
                    hub = SeedProvider.Next(40);
                    step = 4;
                    continue;

                case 6:
                    selector = FileBackedQueue.ComputeOffset(25);
                    // 2 ^ 174 = 172, so step 6 always continues at step 3.
                    hub = 2;
                    step = 4;
                    continue;

                case 7:
                    // Only branch 178 consults route: -174 goes to step 11 to add an entry, -173
                    // to step 12 to reload state, and -172 to step 0; 179 goes to step 10 and 180
                    // to step 1.
                    switch (branch)
                    {
                        case 178:
                            switch (route)
                            {
                                case -174:
                                    step = 11;
                                    continue;

                                case -173:
                                    step = 12;
                                    continue;

                                case -172:
                                    step = 0;
                                    continue;
                            }

                            // 29 ^ 174 = 179 at step 2, which this switch maps to step 10.
                            branch = 29;
                            step = 2;
                            continue;

                        case 179:
                            step = 10;
                            continue;

                        case 180:
                            step = 1;
                            continue;

                        default:
                            selector = 1;
                            step = 3;
                            continue;
                    }

                case 8:
                    branch = DashboardPage.ComputeSwitchValue(141);
                    // 2 ^ 172 = 174 at step 3, which step 4 maps to step 2 when hub is 170.
                    selector = 2;
                    step = 3;
                    continue;

                case 10:
                    route = IndexedMap.MapCodeToIndex(62);
                    // 26 ^ 174 = 180 at step 2, which step 7 maps to step 1.
                    branch = 26;
                    step = 2;
                    continue;

                case 11:
                    // Tracing the follow-up values through step 0 gives this chain: TcmProfile,
                    // AuxProfileStandard, AuxProfileLabeled, AuxProfileFlagged, AuxProfileCompact,
                    // AuxProfileSimple, TpmsProfile, AuxProfileShort, AuxProfileTimed, then
                    // AuxProfileExtended. The successor of AuxProfileExtended comes from a helper.
                    switch (state)
                    {
                        case 178:
                            AddEntry(new AuxProfileStandard());
                            state = 21;
                            step = 0;
                            continue;

                        case 179:
                            AddEntry(new AuxProfileShort());
                            state = 20;
                            step = 0;
                            continue;

                        case 180:
                            AddEntry(new AuxProfileCompact());
                            state = 27;
                            step = 0;
                            continue;

                        case 181:
                            AddEntry(new TcmProfile());
                            state = 30;
                            step = 0;
                            continue;

                        case 182:
                            AddEntry(new AuxProfileExtended());
                            state = EcuSegmentDefinition8.Next(107);
                            step = 0;
                            continue;

                        case 183:
                            AddEntry(new AuxProfileSimple());
                            state = 23;
                            step = 0;
                            continue;

                        case 184:
                            AddEntry(new AuxProfileTimed());
                            state = 26;
                            step = 0;
                            continue;

                        case 185:
                            AddEntry(new AuxProfileLabeled());
                            state = 22;
                            step = 0;
                            continue;

                        case 186:
                            AddEntry(new AuxProfileFlagged());
                            state = 24;
                            step = 0;
                            continue;

                        case 187:
                            AddEntry(new TpmsProfile());
                            state = 31;
                            step = 0;
                            continue;

                        case 188:
                            return;

                        // -7 ^ 170 = -173 at step 1, which step 7 maps to step 12, so state is
                        // reloaded.
                        default:
                            route = -7;
                            step = 1;
                            continue;
                    }

                case 12:
                    state = IndexedMap.MapCodeToIndex(85);
                    route = -2;
                    step = 1;
                    continue;
            }
        }
    }
}
