namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    /// <summary>
    /// Content of a layout item, as LayoutPageItemInfo attribute 11 answers.
    /// </summary>
    public enum LayoutContentType
    {
        None = 0,
        Mapper = 1,
        Browser = 2,
        Legend = 3,
        Text = 4,
        Shape = 5,
        Image = 6,
        EmptyFrame = 7,
        CustomFrame = 8
    }

    /// <summary>
    /// Kind of a MapBasic object, as ObjectInfo attribute 1 answers.
    /// </summary>
    public enum ObjectType
    {
        Ellipse = 2,
        Line = 3,
        Pline = 4,
        Point = 5,
        Region = 7,
        Rectangle = 8,
        RoundRect = 9,
        Text = 10
    }

    /// <summary>
    /// Justification of a text object, as ObjectInfo attribute 5 answers.
    /// </summary>
    public enum JustifyType
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
