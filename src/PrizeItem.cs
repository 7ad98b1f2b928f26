/// <summary>
/// One prize as the prize popup shows it: its picture, name and count.
/// </summary>
public interface PrizeItem
{
    string icon { get; }
    string name { get; }
    int count { get; }
}
