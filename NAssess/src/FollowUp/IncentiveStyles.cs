/*
 * Two ways an incentive may be awarded: guaranteed, or by lottery.
 */
namespace NAssess.FollowUp
{
	public enum IncentiveStyles
	{
		Guaranteed,
		Lottery
	}
}
