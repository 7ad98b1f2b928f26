/// <summary>
/// Kind of an event, as the server's ae_type number. Activity is the lowest and Choice the highest of the kinds the game handles (EventData compares them by number); GuessBig and Dice are the older names of GuessSize and DiceThrow.
/// </summary>
public enum EventKind
{
    Activity = 0,
    Card = 1,
    FingerGuess = 2,
    GuessSize = 3,
    DiceThrow = 4,
    Choice = 5,
    GuessBig = GuessSize,
    Dice = DiceThrow,
}
