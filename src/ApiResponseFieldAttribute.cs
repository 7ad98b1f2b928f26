using System;

/// <summary>
/// Documents one field of the server's reply: "path, Type" and what it holds.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class ApiResponseFieldAttribute : Attribute
{
    public string name_type;
    public string comment;

    public ApiResponseFieldAttribute(string name_type, string comment = "")
    {
        this.name_type = name_type;
        this.comment = comment;
    }
}
