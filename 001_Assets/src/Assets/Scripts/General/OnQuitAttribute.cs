using System;

/// <summary>
/// Статический метод, который вызывает HomeThread (см. HomeThread)
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class OnQuitAttribute : Attribute
{
}
