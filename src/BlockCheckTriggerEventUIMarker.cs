using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a screen that must not be covered by a new event: while the screen is shown, its marker
/// is in ui_blockers, and the event loops wait.
/// </summary>
public class BlockCheckTriggerEventUIMarker : MonoBehaviour
{
    public static List<BlockCheckTriggerEventUIMarker> ui_blockers = new List<BlockCheckTriggerEventUIMarker>();

    void OnEnable()
    {
        ui_blockers.Add(this);
    }

    void OnDisable()
    {
        ui_blockers.Remove(this);
    }
}
