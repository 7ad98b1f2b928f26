using System;

/// <summary>
/// Documents what a server call does.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class CommentAttribute : Attribute
{
    public string comment;

    public CommentAttribute(string comment)
    {
        this.comment = comment;
    }
}
