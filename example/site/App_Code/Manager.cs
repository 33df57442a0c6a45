using System;
using System.Collections.Generic;
using System.Net.Mail;
using MyNHibernateContrib;
using NAssess;
using NAssess.Evaluating;
using NAssess.FollowUp;
using NAssess.Reporting;

/// <summary>What the host gives NAssess's controls: its evaluations and assessments, through DbMgr.</summary>
public class Manager : INAssessManager {
	public Assessment GetAssessment(int assessmentId) {
		return DbMgr.Get<Assessment>(assessmentId);
	}

	public Evaluation GetEvaluation(int evaluationId) {
		return DbMgr.Get<Evaluation>(evaluationId);
	}

	public IEnumerable<Evaluation> GetDataSetEvaluations(int questionnaireId) {
		foreach (Evaluation evaluation in DbMgr.GetList<Evaluation>())
			if (evaluation.IncludeInDataSet && evaluation.Questionnaire != null && evaluation.Questionnaire.Id == questionnaireId)
				yield return evaluation;
	}

	public void SaveEvaluation(Evaluation evaluation) {
		DbMgr.Save(evaluation);
		DbMgr.Commit();
	}

	public IEnumerable<Study> GetStudies() {
		return DbMgr.GetList<Study>();
	}

	// The example runs no follow-up studies, so it has no incentives or invitations to hand out.
	public Incentive FindUnassignedIncentive(IncentiveCollection incentivePool) {
		return null;
	}

	public MailAddress GetMailAddressFor(EventTracker eventTracker) {
		return null;
	}
}
