using System;

/// <summary>
/// Documents one field sent to the server: "name, Type" and what it holds.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class ApiFieldAttribute : Attribute
{
    public string name_type;
    public string comment;

    public ApiFieldAttribute(string name_type, string comment = "")
    {
        this.name_type = name_type;
        this.comment = comment;
    }
}
