/*
 * Boat that delivers a wave of units. It frames the camera on itself, plays the arrival effect and
 * rebuilds the navigation graph over its footprint after 1.2 s. It then spawns each listed unit
 * type the given number of times on the Defenders team, each with a resource reward, and finally
 * enables them all through GoBattle. Its own Start builds the footprint without moving the boat.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class BoatWave : Boat
{
    /// <summary>
    /// Unit data mapped to how many of it to spawn; when null, nothing spawns and GoBattle runs
    /// straight away.
    /// </summary>
    public Dictionary<MeleeData, int> waveUnits;
    public int level;
   
    void Start()
    {
        bounds = new Bounds(new Vector3(size / 2, 0, size / 2), new Vector3(size, size, size));

        StartCoroutine(SpawnUnits());
    }

    protected override IEnumerator SpawnUnits()
    {
		Static.instance.MainCamera.Show(transform.position + new Vector3(size / 2, 0, size / 2));

        SpawnEffect();

        yield return new WaitForSeconds(1.2f);

        UpdateNav();
        
        if (waveUnits != null)
        {
            // Yielding a plain value waits one frame before the first spawn.
            yield return 1;

            foreach (var stack in waveUnits)
            {
                for (int i = 0; i < stack.Value; i++)
                {
                    DamageDealer spawnEnt = uManager.spawn(stack.Key, level) as DamageDealer;

                    spawnEnt.transform.parent = transform;
                    spawnEnt.transform.position = transform.position + bounds.center + new Vector3(UnityEngine.Random.Range(-bounds.extents.x, bounds.extents.x) * .6f, 0, UnityEngine.Random.Range(-bounds.extents.z, bounds.extents.z) * .6f);
                    
                    // Trolls carry 1 stone, orcs and shamans 2 gold, and every other unit 1 gold.
                    if (stack.Key.ID == (int)ID.Troll)
                    {
                        (spawnEnt as Attacker).resourceType = ResourceType.Stone;
 (spawnEnt as Attacker).amount = 1;
                    }
                    else
                    {
                        (spawnEnt as Attacker).resourceType = ResourceType.Gold;

                        if (stack.Key.ID == (int)ID.Orc || stack.Key.ID == (int)ID.Shaman)
                        {
                            (spawnEnt as Attacker).amount = 2;
                        }
                        else
                        {
                            (spawnEnt as Attacker).amount = 1;
                        }
                    }

                    spawnEnt.team = UnitTeam.Defenders;
                    

                    dds.Add(spawnEnt);

                    // Each type's units are spread over about one second: 4 units spawn 0.25 s
                    // apart.
                    yield return new WaitForSeconds(1f / stack.Value);	
                }
            }
        }
        
        GoBattle();
    }
}
