// A panel or mode that takes the Escape key while it is on top of TouchManager's stacks.
public interface EscapeHandler
{
    // Handles Escape; returns whether TouchManager pops this handler off its stack.
    bool OnEscape();

    // Called when the handler above it was popped and this one is on top again.
    void OnEscapeTo();
}
