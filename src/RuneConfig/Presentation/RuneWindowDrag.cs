/*
 * Tracks a mouse drag of the configuration window in desktop coordinates. CanStart decides whether
 * a press may begin a drag, and Begin records the window box and pointer. Move derives a clamped
 * window box from the pointer delta, and End clears the state. Move reports nothing until Begin
 * has been called.
 */
namespace RuneConfig.Presentation;

public sealed class RuneWindowDrag
{
    private Box _start;
    private float _pointerX;
    private float _pointerY;
    public bool Active { get; private set; }
    public bool Moved { get; private set; }

    public static bool CanStart(
        float localX, float localY, int button, bool available,
        bool used, bool captured, bool overControl) =>
        button == 0 && available && !used && !captured && !overControl
        && RuneGeometry.Window.Contains(localX, localY);

    public void Begin(Box window, float desktopX, float desktopY)
    {
        _start = window; _pointerX = desktopX; _pointerY = desktopY;
        Active = true; Moved = false;
    }

    public bool Move(float desktopX, float desktopY, float screenWidth,
        float screenHeight, out Box window)
    {
        window = _start;
        if (!Active) return false;
        var deltaX = desktopX - _pointerX;
        var deltaY = desktopY - _pointerY;
        // Squared distances under 9 are ignored until the first real move; a delta of (2,2) gives
        // 8 and no move. Once Moved is set, every delta applies.
        if (!Moved && deltaX * deltaX + deltaY * deltaY < 3f * 3f) return false;
        Moved = true;
        // The offset is always taken from the start box rather than the last position, so steps do
        // not accumulate. The result is then clamped to the screen size.
        window = RuneLayout.ClampWindow(_start.Move(deltaX, deltaY), screenWidth, screenHeight);
        return true;
    }

    public void End() { Active = false; Moved = false; }
}
