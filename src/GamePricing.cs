/*
 * Turns resource amounts and remaining time into a gem-equivalent price, and gives a random-unlock
 * price that grows with the unlocked episode.
 */
using UnityEngine;

public static class GamePricing {
	
	private const float tokenMult = 12.0f;
	private const float goldMult = 0.041666668f;
	private const float woodMult = 0.05f;
	private const float stoneMult = 0.0625f;
	private const float ironMult = 0.083333336f;	
	private const float resCounter = 0.9f;
	
	private const float timeDiv = 75f;
	private const float timeCounter = 1.25f;
		
	public static float resPrice(ResourceType type, int amount)
	{
		if(amount <= 0 || type == ResourceType.All) return 0;
		if(type == ResourceType.Gem) return amount;
		if(type == ResourceType.Token)
			return (amount * tokenMult);
		
		// exp(0.9·ln amount) is amount^0.9, so larger amounts cost less per unit: 1000 gold gives
		// about 501 × 0.0417 ≈ 20.9.
		float fAmount = Mathf.Exp(resCounter * Mathf.Log((float)amount));
		if(type == ResourceType.Gold)
			return (fAmount * goldMult);
		if(type == ResourceType.Wood)
			return (fAmount * woodMult);
		if(type == ResourceType.Stone)
			return (fAmount * stoneMult);
		return (fAmount * ironMult);
	}
	
	public static float speedUpPrice(float time)
	{
		if(time <= 0f) return 0;
		float divisor = timeDiv*Mathf.Clamp((time*time)/(300f*300f),1f,2f);
		// Equals (time/75)^1.25, so 300 gives 4^1.25 ≈ 5.66.
		return Mathf.Exp(timeCounter * Mathf.Log(time/timeDiv));
	}
	
	public static int randomUnlockPrice{
		// Episode 0 costs 50, and each further episode adds 75.
		get { return 50 + Player.unlockedEpisode *75; }
	}
}
