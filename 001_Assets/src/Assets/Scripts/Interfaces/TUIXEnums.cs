public enum TTextAlignment
{
    Left = 0,
    Center = 1,
    Right = 2
}

public enum TFillMode
{
    SingleColor = 0,
    VerticalGradient = 1,
    HorizontalGradient = 2,
    QuadGradient = 3,
    ProjectedTexture = 4,
    StretchedTexture = 5
}
