/// <summary>
/// Why the points of interest changed.
/// </summary>
public enum PoisDataChangAct
{
    NewGame,
    OpenedBoxRemoved,
    UpdateList,
}
