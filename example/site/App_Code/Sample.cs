/*
 * Supplies the example's questionnaire and its assessment: every read looks the questionnaire up
 * by name in the database and, if none matches, builds it from two XML files under App_Data, then
 * saves and commits it.
 */
using System.Web.Hosting;
using System.Xml;
using MyNHibernateContrib;
using NAssess.Evaluating;
using NAssess.Reporting;

/// <summary>The example's questionnaire (App_Data/codebook.xml) and its assessment (App_Data/report.xml),
/// stored in the database on first use.</summary>
public static class Sample {
	public const string Name = "Happiness";

	public static Questionnaire Questionnaire {
		get {
			foreach (Questionnaire existing in DbMgr.GetList<Questionnaire>())
				if (existing.Name == Name) return existing;
			Questionnaire questionnaire = new Questionnaire();
			questionnaire.Name = Name;
			questionnaire.Codebook = new Ddi(Load("codebook.xml"));
			Assessment assessment = new Assessment();
			assessment.Name = Name;
			assessment.MaxParticipants = 100;
			assessment.Template = new ReportTemplate(Load("report.xml"));
			questionnaire.Assessments.Add(assessment);
			DbMgr.Save(questionnaire);
			DbMgr.Commit();
			return questionnaire;
		}
	}

	public static Assessment Assessment {
		get {
			// Returns the first assessment, or null if there is none; each read queries the
			// database again through Questionnaire.
			foreach (Assessment assessment in Questionnaire.Assessments) return assessment;
			return null;
		}
	}

	private static XmlDocument Load(string file) {
		XmlDocument xml = new XmlDocument();
		xml.Load(HostingEnvironment.MapPath("~/App_Data/" + file));
		return xml;
	}
}
