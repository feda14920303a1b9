namespace brironex
{
    /// <summary>
    /// How a controller answered a request: code 1, 2 or 0 of its RETCODE, or a reply of the
    /// request's own function.
    /// </summary>
    enum ControllerResultType
    {
        Succeeded,
        Failed,
        Unknown,
    }
}
