/// <summary>
/// Holds four int counters in a mutable struct; assigning or passing it copies all four.
/// </summary>
internal struct CounterBlock
{
    public int Counter1;
    public int Counter2;
    public int Counter3;
    public int Counter4;
}
