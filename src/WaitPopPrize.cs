using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the prize popup; a coroutine that yields on it goes on once it is closed.
/// </summary>
public class WaitPopPrize : CustomYieldInstruction
{
    bool closed;

    public WaitPopPrize(string msg, List<PrizeItem> prizes = null)
    {
        UIPopPrize.Instance.ShowPrize(msg, prizes, () => closed = true);
    }

    public override bool keepWaiting
    {
        get
        {
            return !closed;
        }
    }
}
