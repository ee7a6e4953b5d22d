/*
 * The two sides of a match; NULL until a class is chosen in the lobby
 */
public enum Faction
{
    NULL,
    HUMAN,
    ALIEN
}
