namespace ROGLBFWUpdateTool
{
    /// <summary>
    /// Modes, colour flags, function ids, direction and speed used in the lighting service's
    /// messages.
    /// </summary>
    public enum modelink
    {
        MODE_SYNC,
        COLOR_NO_SYNC,
        COLOR_SINGLE,
        MODE_STATIC,
        MODE_COLOR_CYCLE,
        MODE_THERMAL,
        MODE_MUSIC,
        FUNC_SYNC_CTRL,
        FUNC_RESET,
        FUNC_FREEZE_SERVICE,
        DIRECTION_RIGHT,
        SPEED_MEDIUM
    }
}
