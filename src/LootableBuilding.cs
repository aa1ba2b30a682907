using UnityEngine;

/// <summary>
/// Enemy building that pays out its resource in step with the damage it takes.
/// </summary>
public class LootableBuilding : BattleBuilding
{
    public ResourceType resourceType;
    public int amount;
    
    private int baseAmount;
    private BattleUManager uManager;
    
    protected override void Start()
    {
        base.Start();
        // Taken at Start, after the manager has assigned amount.
        baseAmount = amount;
        uManager = (BattleUManager)Static.instance.uManager;
    }
    
    public override void TakeDamage(int damageTaken)
    {
        if (dead)
        {
            return;
        }
        base.TakeDamage(damageTaken);
        
        // Payout keeps the remaining amount equal to HP share of the start amount; e.g. base 100
        // at half HP leaves 50; a blow past 0 HP pays no more than is left.
        float part = (float)Mathf.Max(HP, 0) / (float)data.maxHP[idx];
        int lootPiece = Mathf.CeilToInt(amount - part * baseAmount);
        // Pieces of 1 or less are held back and paid later with a larger piece, or with the last blow.
        if (lootPiece > 1 || (dead && lootPiece > 0))
        {
            amount -= lootPiece;

            Production.AddToPlayer(resourceType, lootPiece);
            uManager.resourcesLoot[resourceType] += lootPiece;
            
            GUIManager.instance.UpdateLoot();
            GUIManager.instance.SpawnResourceParticles(transform.position, lootPiece, resourceType);
        }
    }
}
