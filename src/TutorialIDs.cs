/// <summary>
/// Tutorial lessons numbered from zero, starting with Introduction, with Unknown last.
/// </summary>
public enum TutorialIDs 
{
	Introduction,
    MoveWalker,
    BuildHarvester,
    SelfDestruct,
    BuildArmory,
    BuildWalker,
    FireCannon,
    BuildCannon,
    BuildAmmo,
    BuildCarrier,
    MoveWalkersWithCarrier,
    Undermine,

    Unknown
}
