/*
 * Holds the upgrade assets for each type, indexed by level.
 */
using UnityEngine;

public class Upgrades : MonoBehaviour
{
    public MechUpgrade[] attack;
    public MechUpgrade[] speed;
    public MechUpgrade[] defence;
}
