/*
 * Castle state. Deserialization skips the constructor, so only the level constructor sets level.
 */
using ProtoBuf;
using UnityEngine;

[ProtoContract(SkipConstructor = true)]
public class PCastle : PBuilding {
	
	public PCastle(int level)
	{
		this.level = level;
	}
}
