using UnityEngine;

/// <summary>
/// Shows the message popup with OK; a coroutine that yields on it goes on once OK is pressed.
/// </summary>
public class WaitPopOk : CustomYieldInstruction
{
    bool closed;

    public WaitPopOk(string msg)
    {
        UIPop.Instance.ShowOK(msg, () => closed = true);
    }

    public override bool keepWaiting
    {
        get
        {
            return !closed;
        }
    }
}
