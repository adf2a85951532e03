/*
 * Names turn choices: Left, Right, and the separate members Straight, Ahead and Forward.
 */
namespace MapLib
{
    public enum TurnDirection
    {
        Left,
        Right,
        Straight,
        Ahead,
        Forward
    }
}
