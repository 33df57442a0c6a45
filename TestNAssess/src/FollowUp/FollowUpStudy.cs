/*
 * A test study that qualifies an evaluation only when its "qualifies" response is "y", and gives
 * every tracker one fixed invitation key.
 */
using NAssess.FollowUp;
using NAssess.Evaluating;

namespace TestNAssess.FollowUp
{
	internal class FollowUpStudy : Study
	{
        public override bool Qualifies(Evaluation evaluation)
        {
            return (string)evaluation.Responses["qualifies"] == "y";
        }

        public override string GetInvitationKey(EventTracker tracker)
        {
            return "only";
        }
    }
}
