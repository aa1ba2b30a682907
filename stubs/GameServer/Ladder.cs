// Stands in for the game's server: what it keeps (players with their profiles and ratings, battle results) and how a raid moves a rating.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A player as the server keeps them, from the last profile that their game sent.</summary>
class PlayerRecord
{
	public string udid;
	public string name;
	/// <summary>The avatar's number: the hero the player picked.</summary>
	public int avatar;
	/// <summary>The PvP (raid) rating.</summary>
	public int elo;
	/// <summary>The defense rating.</summary>
	public int td;
	public string profile;
}

/// <summary>The result of one raid, as the attacker's game reported it.</summary>
class BattleRecord
{
	public string attacker;
	public string defender;
	public int stars;
	public string casualties;
	public string loot;
	public DateTime time;
}

/// <summary>The players, their ratings and the raids between them.</summary>
class Ladder
{
	// How far one raid moves a rating at most.
	const double K = 32;

	readonly Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
	readonly List<BattleRecord> battles = new List<BattleRecord>();
	readonly Random random = new Random();

	public int Count { get { return players.Count; } }

	/// <summary>Keeps a player's profile with the name, avatar and ratings sent beside it.</summary>
	public void Store(string udid, string name, int avatar, int elo, int td, string profile)
	{
		PlayerRecord player;
		if (!players.TryGetValue(udid, out player))
			players[udid] = player = new PlayerRecord { udid = udid };
		player.name = name;
		player.avatar = avatar;
		player.elo = elo;
		player.td = td;
		player.profile = profile;
	}

	public PlayerRecord Find(string udid)
	{
		PlayerRecord player;
		return players.TryGetValue(udid, out player) ? player : null;
	}

	/// <summary>Another player whose PvP rating is nearest to elo, one of the nearest at random; null if there is nobody else.</summary>
	public PlayerRecord Opponent(string udid, int elo)
	{
		List<PlayerRecord> others = players.Values.Where(p => p.udid != udid).ToList();
		if (others.Count == 0)
			return null;
		int best = others.Min(p => Math.Abs(p.elo - elo));
		List<PlayerRecord> nearest = others.FindAll(p => Math.Abs(p.elo - elo) == best);
		return nearest[random.Next(nearest.Count)];
	}

	/// <summary>The players from first place down, by PvP or defense rating.</summary>
	public List<PlayerRecord> Ranked(bool pvp)
	{
		return players.Values.OrderByDescending(p => pvp ? p.elo : p.td).ThenBy(p => p.udid, StringComparer.Ordinal).ToList();
	}

	/// <summary>
	/// Keeps a raid's result and moves the attacker's PvP rating by Elo, with the game's own odds
	/// (Player.winProb: 500 points make 10 to 1) and stars out of 3 as the score; never below 0.
	/// Returns the new rating.
	/// </summary>
	public int EndGame(PlayerRecord attacker, PlayerRecord defender, int stars, string casualties, string loot)
	{
		battles.Add(new BattleRecord { attacker = attacker.udid, defender = defender.udid, stars = stars, casualties = casualties, loot = loot, time = DateTime.UtcNow });
		double expected = 1.0 / (1.0 + Math.Pow(10.0, (defender.elo - attacker.elo) / 500.0));
		attacker.elo = Math.Max(0, attacker.elo + (int)Math.Round(K * (stars / 3.0 - expected)));
		return attacker.elo;
	}
}
