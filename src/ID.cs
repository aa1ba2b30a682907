/// <summary>
/// Data IDs that the code names. Each value is the ID of that item in the game data, and each
/// name is its localization key.
/// </summary>
public enum ID
{
	None = 0,
	GoblinMelee = 1,
	GoblinRanged = 2,
	Orc = 3,
	Troll = 4,
	Swordman = 5,
	Crossbow = 6,
	Ironclad = 7,
	Mage = 8,
	Archmage = 9,
	Swordemon = 10,
	BuildingHeroCamp = 44,
	Building_T1_Castle = 51,
	BuildingLab = 52,
	BuildingPortal = 55,
	Building_T1_TDPortal = 55,
	BuildingCastle = 56,
	ArtBotinka = 60,
	ArtShield = 61,
	ArtWingedBoots = 62,
	ArtThrowableDagger = 63,
	HeroWarrior = 86,
	Champion_Combat = 86,
	HeroArcher = 87,
	Enchantress_Combat = 87,
	Scaffold = 95,
	Shaman = 97,
	PeasantBuilder = 109,
	PeasantCollector = 110,
	PeasantRepairer = 111,
	CityWall = 118
}
