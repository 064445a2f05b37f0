namespace CallbackContainers
{
    /// <summary>
    /// A callback taking one argument.
    /// </summary>
    public delegate void Callback<T>(T arg);
}
