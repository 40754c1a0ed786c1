/// <summary>
/// Declares four log levels, valued 0 to 3 in declaration order.
/// </summary>
public enum  LogLevels
{
    Debug,
    Info,
    Warning,
    Error
}
