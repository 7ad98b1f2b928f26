using UnityEngine;

/// <summary>
/// Counts the player's steps in the LBS game from the distance the location service has seen
/// them walk.
/// </summary>
public class StepCounter : MonoSingleton<StepCounter>
{
    [Tooltip("一步的长度(米)")]
    public float step_length = 0.7f;

    public bool is_running { get; private set; }
    public int steps { get; private set; }

    float start_move;

    public void StartStepCounter()
    {
        is_running = true;
    }

    public void StopStepCounter()
    {
        is_running = false;
    }

    /// <summary>
    /// Counts from zero again.
    /// </summary>
    public void StartCountPlayerStep()
    {
        start_move = AMapLocationHelperMono.Instance.total_move;
        steps = 0;
    }

    void Update()
    {
        if (is_running)
        {
            steps = Mathf.FloorToInt((AMapLocationHelperMono.Instance.total_move - start_move) / step_length);
        }
    }
}
