using System;

/// <summary>
/// Documents where the reply's data is kept.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class DataAttribute : Attribute
{
    public string data;

    public DataAttribute(string data)
    {
        this.data = data;
    }
}
