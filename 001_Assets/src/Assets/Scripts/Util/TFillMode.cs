/// <summary>
/// Six fill options with explicit values 0 to 5: one solid color, three gradient layouts, or two
/// texture placements.
/// </summary>
public enum TFillMode
{
    SingleColor = 0,
    VerticalGradient = 1,
    HorizontalGradient = 2,
    QuadGradient = 3,
    ProjectedTexture = 4,
    StretchedTexture = 5
}
