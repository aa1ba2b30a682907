/*
 * Chest form of Loot. Start hides a looted chest unless showUsed is set; otherwise it shows the
 * open or closed model, plus the gem for keystone drops or the portcoin for token drops. doOpen
 * swaps to the open model.
 */
using UnityEngine;

public class LootChest : Loot
{
	public SpriteRenderer gemColor;
	public GameObject gem;
	public GameObject portcoin;
	public GameObject closed;
	public GameObject opened;
	
	public Color color
	{
		get { return gemColor.color; }
		set
		{
			gemColor.color = value;
		}
	}
	
	void Start()
	{
		if (looted && !showUsed)
		{
			gameObject.SetActive(false);
		}
		else
		{
			initLooks();
		}
	}
	
	public override void doOpen()
	{
		base.doOpen();
		opened.SetActive(true);
		closed.SetActive(false);
	}
	
	public void initLooks()
	{
		opened.SetActive(looted);
		closed.SetActive(!looted);
		gem.SetActive(dropType == LootType.keystone);
		portcoin.SetActive(dropType == LootType.token);
	}
}
