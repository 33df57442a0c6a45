/*
 * Names five states an event tracker can hold.
 */
namespace NAssess.FollowUp
{
	public enum EventTrackerState
	{
		Dormant,
		Active,
		Completed,
		Expired,
		InProgress
	}
}
