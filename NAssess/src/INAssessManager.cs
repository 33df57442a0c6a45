/*
 * Declares the data access that Questionnaire.GetDataTable uses through GetDataSetEvaluations(Id),
 * plus loading and saving of assessments, evaluations, studies, incentives and tracker mail
 * addresses.
 */
using System.Collections.Generic;
using NAssess.Evaluating;
using NAssess.Reporting;
using NAssess.FollowUp;
using System.Net.Mail;

namespace NAssess
{
	public interface INAssessManager
	{
		Assessment GetAssessment(int assessmentId);
		Evaluation GetEvaluation(int evaluationId);
		IEnumerable<Evaluation> GetDataSetEvaluations(int questionnaireId);
		void SaveEvaluation(Evaluation evaluation);

		IEnumerable<Study> GetStudies();

		Incentive FindUnassignedIncentive(IncentiveCollection incentivePool);
		MailAddress GetMailAddressFor(EventTracker eventTracker);
	}
}
