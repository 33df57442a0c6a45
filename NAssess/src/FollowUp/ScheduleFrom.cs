/*
 * Selects which earlier point a follow-up schedule is counted from.
 */
namespace NAssess.FollowUp
{
	public enum ScheduleFrom
	{
		OriginalEvaluation,
		LastScheduledEvent,
		LastCompletedEvent,
	}
}
