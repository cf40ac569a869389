namespace SmartEngineTray.Views
{
    /// <summary>
    /// Where an OSD shows, numbered as the "postion" of an OSD message. RightDown and RightTop
    /// are SROSDView's names for BottomRight and TopRight.
    /// </summary>
    public enum PostionType
    {
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        Bottom,
        BottomLeft,
        Center,
        BottomRight,
        Other,
        RightDown = BottomRight,
        RightTop = TopRight,
    }
}
