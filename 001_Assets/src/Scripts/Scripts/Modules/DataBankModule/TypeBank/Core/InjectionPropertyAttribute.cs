using System;

/// <summary>
/// Свойство, которое контейнер заполняет сервисом после создания класса
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class InjectionPropertyAttribute : Attribute
{
}
