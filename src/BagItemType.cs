/// <summary>
/// Type of a bag item, as the server's pmk_type number.
/// </summary>
public enum BagItemType
{
    Ticket = 2,
    Piece = 3,
    BoxKey = 4,
    MiniProg = 5,
    Ticket3 = 6,
}
