namespace UIComponents.Widgets
{
    // The way a LineConnectorControl runs from its anchor to the value on the other side.
    public enum LineConnectorDirection
    {
        /// <summary>
        /// The first two place the value along the vertical axis, the last two along the
        /// horizontal.
        /// </summary>
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }
}
