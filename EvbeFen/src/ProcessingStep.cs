/// <summary>
/// Kinds of tuning file the generation-B file store keeps, each in its own folder (the twin of
/// FileKind): 0 data log, 1 performance result, 2 trouble codes, 3 flash file, 4 ROM dump,
/// 5 programming log. The "My files" list counts them under its own names.
/// </summary>
public enum ProcessingStep
{
    Step0,
    Step1,
    Step2,
    Step3,
    Step4,
    Step5,
    File2 = Step0,
    Bytes = Step1,
    Text2 = Step2,
    Image = Step4,
    Video = Step5
}
