/// <summary>
/// Maps each tutorial id to a newly created detector, so every call returns a fresh object. That
/// object's base constructor subscribes to the native init event. Any id without a case here throws
/// NotSupportedException with the id in its message, so a new tutorial id needs its own case before
/// it can be loaded.
/// </summary>
public static class TutorialDetectorFactory
{
	/// <summary>
	/// Creates the detector base pendant of given <see cref="TutorialIDs"/>
	/// </summary>
	public static TutorialDetectorBase CreateDetector(TutorialIDs tutorialId)
	{
		switch (tutorialId)
		{
			case TutorialIDs.Introduction: return new IntroductionTutorialDetector();
			case TutorialIDs.MoveWalker: return new MoveWalkerTutorialDetector();
			case TutorialIDs.BuildHarvester: return new BuildHarvesterTutorialDetector();
			case TutorialIDs.SelfDestruct: return new SelfDestructTutorialDetector();
			case TutorialIDs.BuildArmory: return new BuildArmoryTutorialDetector();
			case TutorialIDs.BuildWalker: return new BuildWalkerTutorialDetector();
			case TutorialIDs.FireCannon: return new FireCannonTutorialDetector();
			case TutorialIDs.BuildCannon: return new BuildCannonTutorialDetector();
			case TutorialIDs.BuildAmmo: return new BuildAmmoTutorialDetector();
			case TutorialIDs.BuildCarrier: return new BuildCarrierTutorialDetector();
			case TutorialIDs.MoveWalkersWithCarrier: return new MoveWalkersWithCarrierDetector();
			case TutorialIDs.Undermine: return new UndermineTutorialDetector();

			default:
				throw new System.NotSupportedException(string.Format("No tutorial supported with id: {0}", tutorialId));
		}
	}
}
