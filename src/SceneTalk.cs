/*
 * Dialog step that shows the dialog menu with left and right portraits and a text key made from a
 * dialog prefix and the step id. It then finishes either by handing imDone to SetDialogMenu or at
 * once. Subclasses reuse the display but handle completion themselves.
 */
using UnityEngine;
using System;

[Serializable]
public class SceneTalk : SceneBasic {
	public enum TalkerFace {
		none = 0,
		champion = 1,
		enchantress = 2,
		archmage = 3,
		peasant = 11, // tutorial exception
		swordman = 12,
		crossbowman = 13,
		ironclad = 14,
		mage = 15,
		demonchamp = 51,
		dragon = 52,
		gob_melee = 61,
		gob_ranged = 62,
		orc = 63,
		troll = 64,
		shaman = 65,
	}
	public TalkerFace leftFace;
	public TalkerFace rightFace;
	public DialogTail tail;
	/// <summary>
	/// Faces with no case, such as none, peasant, dragon and shaman, and units whose data is not
	/// MeleeData give no sprite.
	/// </summary>
	public static Sprite charFromEnum(TalkerFace talker) {
		ID unitID;
		switch (talker) {
			case TalkerFace.champion: unitID = ID.Champion_Combat; break;
			case TalkerFace.enchantress: unitID = ID.Enchantress_Combat; break;
			case TalkerFace.archmage: unitID = ID.Archmage; break;
			case TalkerFace.swordman: unitID = ID.Swordman; break;
			case TalkerFace.crossbowman: unitID = ID.Crossbow; break;
			case TalkerFace.ironclad: unitID = ID.Ironclad; break;
			case TalkerFace.mage: unitID = ID.Mage; break;
			case TalkerFace.gob_melee: unitID = ID.GoblinMelee; break;
			case TalkerFace.gob_ranged: unitID = ID.GoblinRanged; break;
			case TalkerFace.orc: unitID = ID.Orc; break;
			case TalkerFace.troll: unitID = ID.Troll; break;
			case TalkerFace.demonchamp: unitID = ID.Swordemon; break;
			default: return null;
		}
		MeleeData mdat = Data.GetByID((int)unitID) as MeleeData;
		if (mdat == null) return null;
		return mdat.mainImage;
	}
	public override void play() {
		base.play();
		string text;
		// With a parent the key is prefix_id, so prefix intro and id 3 give intro_3. Without a
		// parent, the registered scenario's prefix plus s gives intros3. With neither, play
		// returns without showing anything or calling imDone.
		if (parent != null) {
			text = parent.dialogPrefix + "_" + id;
		}
		else if (Static.instance.sScenario != null) {
			text = Static.instance.sScenario.dialogPrefix + "s" + id;
		}
		else {
			return;
		}
		GUIManager.instance.ShowDialogMenu();
		// The exact type check keeps subclasses such as TutorialStep from finishing here; they
		// call imDone themselves.
		if (waitForIt && GetType() == typeof(SceneTalk)) {
			GUIManager.instance.SetDialogMenu(charFromEnum(leftFace), charFromEnum(rightFace), " ", text, tail, null, imDone, true);
		}
		else {
			GUIManager.instance.SetDialogMenu(charFromEnum(leftFace), charFromEnum(rightFace), " ", text, tail, null, null, true);
			if (GetType() == typeof(SceneTalk)) {
				imDone();
			}
		}
	}
}
