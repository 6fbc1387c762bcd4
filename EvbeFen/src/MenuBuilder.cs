/*
 * Category whose items use a DiagnosticSessionTask. Its constructor adds one profile, then walks a
 * loop that XORs state with 176 each turn and adds the entries named by the result. Most cases add
 * two entries and set a small value that becomes the next case. Cases 173, 174, 175 and 184 run an
 * inner loop with its own mask that can add a second entry and sets state. Values that match no
 * case reload state from a helper, and the constructor returns after case 188 adds
 * EcuSegmentDefinition11.
 */
using System.Text;

class MenuBuilder : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(47331);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(48899);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(48947);
        }
    }

    public override SessionTask Options
    {
        get {
            // Each read builds a new task object.
            return new DiagnosticSessionTask();
        }
    }

    public MenuBuilder()
    {
        AddEntry(new ObdEcmProfile());
        // The fixed follow-ups form two chains: 176 → 187 → 174 → 181 → 185 → 183 → 180 → 188
        // (exit), and 173 → 182 → 177 → 186 → 178 → 175 → 179 → 184, after which state comes from
        // a helper. Where either chain is entered depends on EcuProfile2005.ComputeOffset.
        int state = EcuProfile2005.ComputeOffset(147);
        while (true)
        {
            state ^= 176;

            switch (state)
            {
                case 173:
                    AddEntry(new AuxBlock1955());
                    // The inner chain runs -172 (adds AuxBlock2017; -6 ^ 175 = -171), then -171
                    // (state 6; -7 ^ 175 = -170), then -170 (leave). Starting at -171 skips
                    // AuxBlock2017. Starting at -170 leaves state at 173, which the next XOR turns
                    // into 29 and sends to the default arm.
                    int blockStep = SeedProvider.Next(56);
                    while (true)
                    {
                        blockStep ^= 175;

                        switch (blockStep)
                        {
                            case -172:
                                AddEntry(new AuxBlock2017());
                                blockStep = -6;
                                continue;
                            case -171:
                                state = 6;
                                blockStep = -7;
                                continue;
                            case -170:
                                break;
                            default:
                                blockStep = SeedProvider.Next(56);
                                continue;
                        }

                        // Leaves the inner while; the break below then ends the outer switch, so
                        // state is XORed again.
                        break;
                    }
                    break;

                case 174:
                    AddEntry(new EcuSegmentDefinition1());
                    // The chain here is -173 (adds EcuSegmentDefinition2; -2 ^ 172 = -174), then
                    // -174 (state 5, later 5 ^ 176 = 181; -8 ^ 172 = -172), then -172 (leave).
                    int segmentStep = SeedProvider.Next(45);
                    while (true)
                    {
                        segmentStep ^= 172;

                        switch (segmentStep)
                        {
                            case -174:
                                state = 5;
                                segmentStep = -8;
                                continue;
                            case -173:
                                AddEntry(new EcuSegmentDefinition2());
                                segmentStep = -2;
                                continue;
                            case -172:
                                break;
                            default:
                                segmentStep = SeedProvider.Next(45);
                                continue;
                        }

                        break;
                    }
                    break;

                case 175:
                    AddEntry(new AuxBlock1985());
                    // The chain is 169 (adds AuxBlock1972; 7 ^ 175 = 168), then 168 (state 3,
                    // later 179; 5 ^ 175 = 170), then 170 (leave).
                    int pairStep = ItemListController2.ComputeOffset(91);
                    while (true)
                    {
                        pairStep ^= 175;

                        switch (pairStep)
                        {
                            case 168:
                                state = 3;
                                pairStep = 5;
                                continue;
                            case 169:
                                AddEntry(new AuxBlock1972());
                                pairStep = 7;
                                continue;
                            case 170:
                                break;
                            default:
                                pairStep = ItemListController2.ComputeOffset(91);
                                continue;
                        }

                        break;
                    }
                    break;

                case 176:
                    AddEntry(new AuxBlock1863());
                    AddEntry(new AuxBlock1872FlaggedB());
                    // 11 ^ 176 = 187 on the next turn.
                    state = 11;
                    continue;

                case 177:
                    AddEntry(new AuxBlock1874());
                    AddEntry(new AuxBlock1878());
                    state = 10;
                    continue;

                case 178:
                    AddEntry(new AuxBlock1971());
                    AddEntry(new AuxBlock1988());
                    state = 31;
                    continue;

                case 179:
                    AddEntry(new AuxBlock1927());
                    AddEntry(new AuxBlock1829());
                    state = 8;
                    continue;

                case 180:
                    AddEntry(new EcuSegmentDefinition9());
                    AddEntry(new EcuSegmentDefinition10());
                    state = 12;
                    continue;

                case 181:
                    AddEntry(new EcuSegmentDefinition3());
                    AddEntry(new EcuSegmentDefinition4());
                    state = 9;
                    continue;

                case 182:
                    AddEntry(new AuxBlock1968());
                    AddEntry(new AuxBlock1872Flagged());
                    state = 1;
                    continue;

                case 183:
                    AddEntry(new EcuSegmentDefinition7());
                    AddEntry(new EcuSegmentDefinition8());
                    state = 4;
                    continue;

                case 184:
                    AddEntry(new AuxBlock1923());
                    // The chain is -168 (adds AuxBlockSupplement; -27 ^ 178 = -169), then -169
                    // (state from FileBackedQueue.ComputeOffset; -21 ^ 178 = -167), then -167
                    // (leave).
                    int tailStep = ItemListController2.ComputeOffset(83);
                    while (true)
                    {
                        tailStep ^= 178;

                        switch (tailStep)
                        {
                            case -169:
                                state = FileBackedQueue.ComputeOffset(25);
                                tailStep = -21;
                                continue;
                            case -168:
                                AddEntry(new AuxBlockSupplement());
                                tailStep = -27;
                                continue;
                            case -167:
                                break;
                            default:
                                tailStep = ItemListController2.ComputeOffset(83);
                                continue;
                        }

                        break;
                    }
                    break;

                case 185:
                    AddEntry(new EcuSegmentDefinition5());
                    AddEntry(new EcuSegmentDefinition6());
                    state = 7;
                    continue;

                case 186:
                    AddEntry(new AuxBlock1920());
                    AddEntry(new AuxBlock1953());
                    state = 2;
                    continue;

                case 187:
                    AddEntry(new AuxBlock1859());
                    AddEntry(new AuxBlock1858());
                    state = 30;
                    continue;

                case 188:
                    AddEntry(new EcuSegmentDefinition11());
                    // The only return from the constructor.
                    return;

                default:
                    // Any value outside 173–188 draws a new starting state.
                    state = EcuProfile2005.ComputeOffset(147);
                    continue;
            }
        }
    }
}
