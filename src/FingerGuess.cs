/// <summary>
/// Rock-paper-scissors gesture; its number is the answer sent to the server.
/// </summary>
public enum FingerGuess
{
    Stone,
    Scissors,
    Cloth,
}
