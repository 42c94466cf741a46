namespace RenderApp;

// The camera projection a view uses (ViewParameters.ProjectionMode, toggled with O).
public enum Projection
{
    /// <summary>
    /// Perspective is the zero value and is what new ViewParameters start in.
    /// </summary>
    Perspective,
    Orthographic
}
