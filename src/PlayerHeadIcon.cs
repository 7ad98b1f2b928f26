using UnityEngine;

public class PlayerHeadIconData
{
    public string ariconUrl;//图标地址
}

/// <summary>
/// Adds no fields to DataChangedParam; the event itself is the signal.
/// </summary>
public class PlayerHeadIconDataChangedParam : DataChangedParam
{
}
