/*
 * Constructor adds one calibration entry, then runs a dispatch loop over five registers and a step
 * number that adds segment definitions at step 12. Steps 0–3 XOR registers with fixed masks, step
 * 4 routes on hub, and step 7 routes on branch and route. Steps 5, 6, 8, 10 and 11 load values
 * from helpers, so the entries added depend on their results. The constructor returns only when
 * step 12 sees state -170.
 */
using System.Text;

class ViewCommandGroup : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(41358);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(40969);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(41062);
        }
    }

    public ViewCommandGroup()
    {
        AddEntry(new EcmToyotaCalibration());
        int state = 0;
        int route = 0;
        int branch = 0;
        int selector = 0;
        int hub = 0;
        // route 27 becomes 27 ^ 169 = 178 at step 1, which step 7 maps to step 0 when branch is
        // 170.
        int step = 11;

        while (true)
        {
            switch (step)
            {
                // XOR with 177: -31 after AuxSegmentDefinition2 becomes -176
                // (AuxSegmentDefinition3), unless step 11 reloads state first.
                case 0:
                    state ^= 177;
                    step = 10;
                    continue;

                case 1:
                    route ^= 169;
                    step = 8;
                    continue;

                case 2:
                    branch ^= 175;
                    step = 6;
                    continue;

                case 3:
                    selector ^= 171;
                    step = 5;
                    continue;

                case 4:
                    hub ^= 178;

                    // 170 defers to selector (-171 → step 7, -170 → step 8, -169 → step 2), 171
                    // goes to step 6 and 172 to step 3; other values reload hub at step 5.
                    switch (hub)
                    {
                        case 170:
                            switch (selector)
                            {
                                case -171:
                                    step = 7;
                                    continue;

                                case -170:
                                    step = 8;
                                    continue;

                                case -169:
                                    step = 2;
                                    continue;
                            }

                            // 25 ^ 178 = 171, which sends the repeated step 4 to step 6.
                            hub = 25;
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
                    hub = DashboardPage.ComputeSwitchValue(145);
                    step = 4;
                    continue;

                case 6:
                    selector = CombinedLogProfileA.DeriveOffset(61);
                    // 30 ^ 178 = 172, so step 6 always continues at step 3.
                    hub = 30;
                    step = 4;
                    continue;

                case 7:
                    // 169 goes to step 10 and 171 to step 1, while 170 consults route: 176 reloads
                    // state at step 11, 177 adds an entry at step 12, and 178 goes to step 0.
                    switch (branch)
                    {
                        case 169:
                            step = 10;
                            continue;

                        case 170:
                            switch (route)
                            {
                                case 176:
                                    step = 11;
                                    continue;

                                case 177:
                                    step = 12;
                                    continue;

                                case 178:
                                    step = 0;
                                    continue;
                            }

                            // 6 ^ 175 = 169 at step 2, which this switch maps to step 10.
                            branch = 6;
                            step = 2;
                            continue;

                        case 171:
                            step = 1;
                            continue;

                        default:
                            // -3 ^ 171 = -170 at step 3, which step 4 maps to step 8 when hub is
                            // 170.
                            selector = -3;
                            step = 3;
                            continue;
                    }

                case 8:
                    branch = IndexedMap.MapCodeToIndex(73);
                    // -4 ^ 171 = -169 at step 3, leading to step 2 when hub is 170.
                    selector = -4;
                    step = 3;
                    continue;

                case 10:
                    route = DashboardPage.ComputeSwitchValue(145);
                    // 4 ^ 175 = 171 at step 2, which step 7 maps to step 1.
                    branch = 4;
                    step = 2;
                    continue;

                case 11:
                    state = ItemListController2.ComputeOffset(88);
                    route = 27;
                    step = 1;
                    continue;

                case 12:
                    // Traced through step 0, AuxSegmentDefinition2 leads to definitions 3, 4, 5
                    // and 6 in turn. AuxSegmentDefinition6 leads to -25 ^ 177 = -170, the exit.
                    // The successor of AuxSegmentDefinition1 comes from a helper.
                    switch (state)
                    {
                        case -176:
                            AddEntry(new AuxSegmentDefinition3());
                            state = -29;
                            step = 0;
                            continue;

                        case -175:
                            AddEntry(new AuxSegmentDefinition1());
                            state = EcuProfile2005.ComputeOffset(138);
                            step = 0;
                            continue;

                        case -174:
                            AddEntry(new AuxSegmentDefinition4());
                            state = -28;
                            step = 0;
                            continue;

                        case -173:
                            AddEntry(new AuxSegmentDefinition2());
                            state = -31;
                            step = 0;
                            continue;

                        case -172:
                            AddEntry(new AuxSegmentDefinition6());
                            state = -25;
                            step = 0;
                            continue;

                        case -171:
                            AddEntry(new AuxSegmentDefinition5());
                            state = -27;
                            step = 0;
                            continue;

                        case -170:
                            return;

                        default:
                            // 25 ^ 169 = 176 at step 1, which step 7 maps to step 11, so state is
                            // reloaded.
                            route = 25;
                            step = 1;
                            continue;
                    }
            }
        }
    }
}
