/*
 * What a mech upgrade improves; NULL is the drill's unset working upgrade, so the first ATTACK 0
 * request is not taken for a repeat
 */
public enum UpgradeType
{
    NULL,
    ATTACK,
    SPEED,
    DEFENCE
}
