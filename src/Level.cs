/// <summary>
/// The levels, each loaded from the scene of the same name; a room's "map" property holds one.
/// </summary>
public enum Level
{
    Queue
}
