/*
 * Base for incentives that carry a monetary value, which each subclass stores.
 */
using MyNHibernateContrib.TwoWayCollections;

namespace NAssess.FollowUp
{
	public abstract class DigitalIncentive : Incentive
	{
		public abstract decimal Value { get; set; }
	}
}
