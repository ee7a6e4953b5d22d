/*
 * Asset for one upgrade level: its type, its four ore costs and its effect strength.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "MechUpgrade", menuName = "ScriptableObjects/MechUpgrade", order = 1)]
public class MechUpgrade : ScriptableObject
{
    public UpgradeType upgradeType;

    public int copperCost;
    public int ironCost;
    public int goldCost;
    public int diamondCost;

    public float upgradePower;
}
