/*
 * Declares two game enums: player titles closed by an EnumEnd member, and tutorial pictures closed
 * by a None member.
 */
using UnityEngine;

public enum eTitles
{
	Recruit, Chief, Admiral, Baron, Emperor,
	Traveler, Explorer, Navigator, General,
	Colonel, Major, Captain, Lieutenant,
	Sergeant, Corporal, Private, Champion, Hero,
	President, Minister, Tyrant, Dictator, Crusader,
	Medalist, Veteran,
	
	/// <summary>
	/// Its value, 25, equals the number of titles declared before it.
	/// </summary>
	EnumEnd
	
};

public enum eTutorialPics
{
	WelcomeToGreedGorp,
	HigherGrounds,
	WalkInThePark,
	TheUltimateGoal,
	HighPacedTurnBased,
	TimeForAction,
	FirstSteps,
	ConcTheWorld,
	ALeapOfFaith,
	MoneyVsLand,
	HarvestingTheLand,
	UndermineTheEnemy,
	TacticalSacrafice,
	MoreIsMore,
	ReinfsHaveArrived,
	FireCannon,
	BuildCannon,
	BuildAmmo,
	BuildCarrier,
	PractiseMakesPerfect,
	/// <summary>
	/// Its value, 20, follows the twenty picture members.
	/// </summary>
	None
}
