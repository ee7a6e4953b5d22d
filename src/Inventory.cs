/*
 * Keeps four ore counts on one component. Each Add method raises one count and each Get method
 * reads it, and all counts start at zero when the component starts.
 */
using UnityEngine;

public class Inventory : MonoBehaviour
{
    [SerializeField]
    private int copperCount;

    [SerializeField]
    private int ironCount;

    [SerializeField]
    private int goldCount;

    [SerializeField]
    private int diamondCount;

    /// <summary>
    /// Zeroing the counts here overrides any values set in the Inspector for these serialized
    /// fields.
    /// </summary>
    private void Start()
    {
        copperCount = 0;
        ironCount = 0;
        goldCount = 0;
        diamondCount = 0;
    }

    public void AddCopper(int amount) 
    {
        // A zero amount returns early, while negative amounts are not rejected and lower the
        // count.
        if (amount == 0) 
        {
            return;
        }

        copperCount += amount;
    }

    public int GetCopper() 
    {
        return copperCount;
    }

    public void AddIron(int amount)
    {
        if (amount == 0)
        {
            return;
        }

        ironCount += amount;
    }

    public int GetIron()
    {
        return ironCount;
    }

    public void AddGold(int amount)
    {
        if (amount == 0)
        {
            return;
        }

        goldCount += amount;
    }

    public int GetGold()
    {
        return goldCount;
    }

    public void AddDiamond(int amount)
    {
        if (amount == 0)
        {
            return;
        }

        diamondCount += amount;
    }

    public int GetDiamond()
    {
        return diamondCount;
    }
}
