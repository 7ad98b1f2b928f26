/// <summary>
/// What a tap on the popup's cover does: nothing, or the same as Yes or Cancel.
/// </summary>
public enum UIClickCoverBehavior
{
    None,
    Yes,
    Cancel,
}
