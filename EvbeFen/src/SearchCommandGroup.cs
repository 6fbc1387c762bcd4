/*
 * Constructor adds one profile, then runs a dispatch loop over five registers and a step number
 * that adds record kinds and profiles at step 12. Steps 0–3 XOR registers with fixed masks, step 4
 * routes on hub, and step 8 routes on branch and route. Steps 5, 6, 7, 10 and 11 load values from
 * helpers, so the entries added depend on them. The constructor returns only when step 12 sees
 * state -172.
 */
using System.Text;

class SearchCommandGroup : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48220);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48229);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48277);
        }
    }

    public SearchCommandGroup()
    {
        AddEntry(new EcuProfileCharlie());
        int state = 0;
        int route = 0;
        int branch = 0;
        int selector = 0;
        int hub = 0;
        // route -29 becomes -29 ^ 177 = -174 at step 1, which step 8 maps to step 0 when branch is
        // 177.
        int step = 11;

        while (true)
        {
            switch (step)
            {
                // XOR with 168 maps each follow-up value to the next case: -7 after
                // RecordKindPrimary becomes -175 (RecordKind1840), unless step 11 reloads state
                // first.
                case 0:
                    state ^= 168;
                    step = 10;
                    continue;

                case 1:
                    route ^= 177;
                    step = 7;
                    continue;

                case 2:
                    branch ^= 172;
                    step = 6;
                    continue;

                case 3:
                    selector ^= 173;
                    step = 5;
                    continue;

                case 4:
                    hub ^= 172;

                    // -168 defers to selector (-169 → step 7, -168 → step 8, -167 → step 2), -167
                    // goes to step 6 and -166 to step 3; other values reload hub at step 5.
                    switch (hub)
                    {
                        case -168:
                            switch (selector)
                            {
                                case -169:
                                    step = 7;
                                    continue;

                                case -168:
                                    step = 8;
                                    continue;

                                case -167:
                                    step = 2;
                                    continue;
                            }

                            // -11 ^ 172 = -167 on the repeated step 4, which goes to step 6.
                            hub = -11;
                            continue;

                        case -167:
                            step = 6;
                            continue;

                        case -166:
                            step = 3;
                            continue;
                    }

                    step = 5;
                    continue;

                case 5:
                    hub = IndexedMap.MapCodeToIndex(70);
                    step = 4;
                    continue;

                case 6:
                    selector = FileBackedQueue.ComputeOffset(21);
                    // -10 ^ 172 = -166, so step 6 always continues at step 3.
                    hub = -10;
                    step = 4;
                    continue;

                case 7:
                    branch = EcuProfile2005.ComputeOffset(147);
                    // -12 ^ 173 = -167 at step 3, which step 4 maps to step 2 when hub is -168.
                    selector = -12;
                    step = 3;
                    continue;

                case 8:
                    // 176 goes to step 10 and 178 to step 1, while 177 consults route: -176
                    // reloads state at step 11, -175 adds an entry at step 12, and -174 goes to
                    // step 0.
                    switch (branch)
                    {
                        case 176:
                            step = 10;
                            continue;

                        case 177:
                            switch (route)
                            {
                                case -176:
                                    step = 11;
                                    continue;

                                case -175:
                                    step = 12;
                                    continue;

                                case -174:
                                    step = 0;
                                    continue;
                            }

                            // 28 ^ 172 = 176 at step 2, which this switch maps to step 10.
                            branch = 28;
                            step = 2;
                            continue;

                        case 178:
                            step = 1;
                            continue;

                        default:
                            // -6 ^ 173 = -169 at step 3, which step 4 maps to step 7 when hub is
                            // -168.
                            selector = -6;
                            step = 3;
                            continue;
                    }

                case 10:
                    route = ItemListController2.ComputeOffset(88);
                    // 30 ^ 172 = 178 at step 2, which step 8 maps to step 1.
                    branch = 30;
                    step = 2;
                    continue;

                case 11:
                    state = SeedProvider.Next(56);
                    route = -29;
                    step = 1;
                    continue;

                case 12:
                    // Traced through step 0, RecordKind1888 leads to EcuProfile2000, then
                    // RecordKindPrimary, RecordKind1840 and RecordKind1847, whose successor comes
                    // from a helper. EcuProfile1943 leads to -4 ^ 168 = -172, the exit.
                    switch (state)
                    {
                        case -178:
                            AddEntry(new RecordKindPrimary());
                            state = -7;
                            step = 0;
                            continue;

                        case -177:
                            AddEntry(new EcuProfile1943());
                            state = -4;
                            step = 0;
                            continue;

                        case -176:
                            AddEntry(new RecordKind1847());
                            state = QuickListScreen.ResolveCodeValue(111);
                            step = 0;
                            continue;

                        case -175:
                            AddEntry(new RecordKind1840());
                            state = -8;
                            step = 0;
                            continue;

                        case -174:
                            AddEntry(new EcuProfile2000());
                            state = -26;
                            step = 0;
                            continue;

                        case -173:
                            AddEntry(new RecordKind1888());
                            state = -6;
                            step = 0;
                            continue;

                        case -172:
                            return;

                        default:
                            // -31 ^ 177 = -176 at step 1, which step 8 maps to step 11, so state
                            // is reloaded.
                            route = -31;
                            step = 1;
                            continue;
                    }
            }
        }
    }
}
