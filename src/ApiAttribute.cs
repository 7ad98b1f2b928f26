using System;

/// <summary>
/// Documents the server call a class or method makes: its name.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiAttribute : Attribute
{
    public string name;

    public ApiAttribute(string name)
    {
        this.name = name;
    }
}
