using UnityEngine;

/// <summary>
/// Shows the message popup with OK and Cancel; a coroutine that yields on it goes on once one is
/// chosen, and sel_ok tells which.
/// </summary>
public class WaitPopOkCancel : CustomYieldInstruction
{
    bool closed;
    public bool sel_ok;

    public WaitPopOkCancel(string msg)
    {
        UIPop.Instance.ShowOKCancel(msg, () => { sel_ok = true; closed = true; }, () => closed = true);
    }

    public override bool keepWaiting
    {
        get
        {
            return !closed;
        }
    }
}
