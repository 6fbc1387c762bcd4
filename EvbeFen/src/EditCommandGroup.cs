/*
 * Category whose items are SessionProcedureTwo. Its constructor adds one profile, then runs a
 * dispatch loop over five int registers and a step number. Steps 0–3 XOR one register with a fixed
 * mask, step 4 XORs hub and routes on it, step 8 routes on branch and route, and steps 5, 6, 7, 10
 * and 11 load registers from helper methods. Step 12 adds the calibration variant selected by
 * state, so which variants are added depends on the helper results. The constructor returns only
 * when step 12 sees state -158.
 */
using System;
using System.Text;

class EditCommandGroup : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48665);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48685);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48434);
        }
    }

    public override Type ItemType
    {
        get {
            return typeof(SessionProcedureTwo);
        }
    }

    public EditCommandGroup()
    {
        AddEntry(new VolkswagenEcmProfileB());
        int state = 0;
        int route = 0;
        int branch = 0;
        int selector = 0;
        int hub = 0;
        // Starting at step 11 loads state from a helper before step 12 can ever be reached.
        int step = 11;

        while (true)
        {
            switch (step)
            {
                // Runs after each entry is added. XOR with 174 turns the follow-up value into the
                // next case: -8 from CalibrationVariant14 becomes -170 (CalibrationVariant15),
                // unless step 11 reloads state in between.
                case 0:
                    state ^= 174;
                    step = 10;
                    continue;

                case 1:
                    route ^= 171;
                    step = 7;
                    continue;

                case 2:
                    branch ^= 175;
                    step = 6;
                    continue;

                case 3:
                    selector ^= 169;
                    step = 5;
                    continue;

                case 4:
                    hub ^= 174;

                    // -168 goes to step 6 and -166 to step 3, while -167 defers to selector (171 →
                    // step 7, 172 → step 8, 173 → step 2); any other hub value falls to step 5,
                    // which reloads hub.
                    switch (hub)
                    {
                        case -168:
                            step = 6;
                            continue;

                        case -167:
                            switch (selector)
                            {
                                case 171:
                                    step = 7;
                                    continue;

                                case 172:
                                    step = 8;
                                    continue;

                                case 173:
                                    step = 2;
                                    continue;
                            }

                            // An unmatched selector sets hub to -10 and repeats step 4: -10 ^ 174
                            // = -168, so control goes to step 6, which reloads selector.
                            hub = -10;
                            continue;

                        case -166:
                            step = 3;
                            continue;
                    }

                    step = 5;
                    continue;

                case 5:
                    hub = FileBackedQueue.ComputeOffset(22);
                    step = 4;
                    continue;

                case 6:
                    selector = IndexedMap.MapCodeToIndex(73);
                    // The fixed hub of -12 makes step 4 produce -12 ^ 174 = -166, so step 6 always
                    // continues at step 3.
                    hub = -12;
                    step = 4;
                    continue;

                case 7:
                    branch = ItemListController2.ComputeOffset(87);
                    // selector 4 becomes 4 ^ 169 = 173 at step 3, which step 4 maps to step 2 when
                    // hub is -167.
                    selector = 4;
                    step = 3;
                    continue;

                case 8:
                    // Only branch -178 consults route: 175 reloads state at step 11, 176 goes to
                    // step 12 to add an entry, and 177 goes to step 0; -177 goes to step 10 and
                    // -176 to step 1.
                    switch (branch)
                    {
                        case -178:
                            switch (route)
                            {
                                case 175:
                                    step = 11;
                                    continue;

                                case 176:
                                    step = 12;
                                    continue;

                                case 177:
                                    step = 0;
                                    continue;
                            }

                            // -32 ^ 175 = -177 at step 2, so if branch is unchanged, the next
                            // visit here goes to step 10.
                            branch = -32;
                            step = 2;
                            continue;

                        case -177:
                            step = 10;
                            continue;

                        case -176:
                            step = 1;
                            continue;

                        default:
                            selector = 2;
                            step = 3;
                            continue;
                    }

                case 10:
                    route = EcuProfile2005.ComputeOffset(143);
                    // branch -1 becomes -1 ^ 175 = -176 at step 2, which step 8 maps to step 1.
                    branch = -1;
                    step = 2;
                    continue;

                case 11:
                    state = EcuProfile2020.ComputeMask(171);
                    // route 26 becomes 26 ^ 171 = 177 at step 1, which step 8 maps to step 0 when
                    // branch is -178.
                    route = 26;
                    step = 1;
                    continue;

                case 12:
                    switch (state)
                    {
                        // Each case adds one variant and sets a value that step 0 XORs into the
                        // next case. Traced this way, TcmCalibrationVariant leads to variants 1
                        // through 6, and variants 7 through 16 follow in ascending order.
                        // CalibrationVariant16 leads to -52 ^ 174 = -158, the exit case.
                        case -175:
                            AddEntry(new CalibrationVariant14());
                            state = -8;
                            step = 0;
                            continue;

                        case -174:
                            AddEntry(new CalibrationVariant12());
                            state = -16;
                            step = 0;
                            continue;

                        case -173:
                            AddEntry(new CalibrationVariant3());
                            state = -12;
                            step = 0;
                            continue;

                        case -172:
                            AddEntry(new CalibrationVariant16());
                            state = -52;
                            step = 0;
                            continue;

                        case -171:
                            AddEntry(new CalibrationVariant7());
                            state = -13;
                            step = 0;
                            continue;

                        case -170:
                            AddEntry(new CalibrationVariant15());
                            state = -6;
                            step = 0;
                            continue;

                        case -169:
                            AddEntry(new CalibrationVariant9());
                            state = -50;
                            step = 0;
                            continue;

                        case -168:
                            AddEntry(new CalibrationVariant6());
                            // Here the next state comes from SeedProvider.Next, so what follows
                            // CalibrationVariant6 is not fixed by this method.
                            state = SeedProvider.Next(56);
                            step = 0;
                            continue;

                        case -167:
                            AddEntry(new CalibrationVariant11());
                            state = -4;
                            step = 0;
                            continue;

                        case -166:
                            AddEntry(new CalibrationVariant4());
                            state = -14;
                            step = 0;
                            continue;

                        case -165:
                            AddEntry(new CalibrationVariant2());
                            state = -3;
                            step = 0;
                            continue;

                        case -164:
                            AddEntry(new CalibrationVariant5());
                            state = -10;
                            step = 0;
                            continue;

                        case -163:
                            AddEntry(new CalibrationVariant8());
                            state = -7;
                            step = 0;
                            continue;

                        case -162:
                            AddEntry(new CalibrationVariant13());
                            state = -1;
                            step = 0;
                            continue;

                        case -161:
                            AddEntry(new CalibrationVariant1());
                            state = -11;
                            step = 0;
                            continue;

                        case -160:
                            AddEntry(new CalibrationVariant10());
                            state = -9;
                            step = 0;
                            continue;

                        case -159:
                            AddEntry(new TcmCalibrationVariant());
                            state = -15;
                            step = 0;
                            continue;

                        case -158:
                            return;

                        default:
                            // An unlisted state sets route to 4. At step 1, 4 ^ 171 = 175, and
                            // route 175 leads step 8 to step 11, which reloads state.
                            route = 4;
                            step = 1;
                            continue;
                    }
            }
        }
    }
}
