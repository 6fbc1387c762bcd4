using System;

/// <summary>
/// Sides of a view that InsetsExtensions.SetInsetsPadding pads with the window insets. Right is
/// Selectable; the other names are the callers' names for the sides they pad.
/// </summary>
[Flags]
enum ViewFlags
{
    None = 0,
    Top = 1,
    Bottom = 2,
    Left = 4,
    Selectable = 8,

    Right = Selectable,
    Horizontal = Left | Right,
    Vertical = Top | Bottom,
    Width = Horizontal,
    Height = Vertical,

    // Top and bottom: status and navigation bars.
    Clickable = Top,
    Focusable = Bottom,
    MainBackground = Top,
    NavigationBarBackground = Bottom,
    PadTop = Top,
    PadBottom = Bottom,
    NoClipToPadding = Top,
    PaddingBottom = Bottom,

    // Left and right: display cutouts beside the content.
    BoundPattern = Left,
    UnboundPattern = Right,
    Background = Left,
    LineColor = Right,
    Root = Left,
    Focus = Right,
    Overlap = Left,
    Mirror = Right,
    BACK_COLOUR_LIST = Left,
    TEXT_COLOUR_LIST = Right,
    CrossFade = Left,
    Opaque = Right,
}
