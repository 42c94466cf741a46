namespace RenderApp;

// What a mouse drag on the image does: left button orbits, right button pans.
public enum Movement
{
    /// <summary>
    /// None is the zero value, so default(Movement) means no drag.
    /// </summary>
    None,
    Rotate,
    Pan
}
