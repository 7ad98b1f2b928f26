using System;

/// <summary>
/// Documents that the server call is signed (timestamp and sign fields).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiSignAttribute : Attribute
{
}
