/// <summary>
/// The size of a control unit's map table: Height maps (the pages to switch between), Width the
/// selected one.
/// </summary>
internal struct Dimensions
{
    public int Width { get; set; }
    public int Height { get; set; }
    public int PageCount => Height;
}
