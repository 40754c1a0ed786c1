public enum LogLevels
{
	Debug,
	Warning,
	Error
}
