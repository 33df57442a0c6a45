using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using NerdBank.Tools;
using NAssess.Engines.Reporting.Graphs;
using NAssess.Evaluating;
using MyNHibernateContrib.TwoWayCollections;
using MyNHibernateContrib.GenericCollections;

namespace NAssess.Reporting {
	/// <summary>
	/// Defines an Assessment object that is used to conduct and manager
	/// assessments.
	/// </summary>
	public class Assessment :
	IParentReferencingNode<Assessment, Questionnaire> {
		
		#region Private Variables
		private const string reportXPathCachePrefix = @"ReportXPath: ";
		private int id;
		private string name;
		private string description;
		private Questionnaire questionnaire;
		/// <summary>
		/// Defaults to the UI culture of the thread that constructs the object.
		/// </summary>
		private CultureInfo primaryCulture = CultureInfo.CurrentUICulture;
		private IDictionary templatesSet;
		private IDictionary<CultureInfo, ReportTemplate> templates;
		/// <summary>
		/// All four limits start at 1 so every Min &lt;= Max check passes initially.
		/// </summary>
		private int minParticipants = 1;
		private int maxParticipants = 1;
		private int minEvalsPerParticipant = 1;
		private int maxEvalsPerParticipant = 1;
		private bool allowGuestQuestionnaires;
		#endregion

		#region Public Variables
		/// <summary>
		/// The id of the assessment
		/// </summary>
		virtual public int Id {
			get { return id; }
			private set { id = value; }
		}

		/// <summary>
		/// The name of the assessment.
		/// </summary>
		virtual public string Name {
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The description of the assessment.
		/// </summary>
		virtual public string Description {
			get { return description; }
			set { description = value; }
		}
		
		/// <summary>
		/// The questionnaire containing this assessment.
		/// </summary>
		virtual public NAssess.Evaluating.Questionnaire Questionnaire
		{
			get
			{
				return questionnaire;
			}
			private set
			{
				questionnaire = value;
			}
		}

		virtual public CultureInfo PrimaryCulture {
			get { return primaryCulture; }
			set {
				if (value == null) {
					throw new ArgumentNullException("PrimaryCulture");
				}
				primaryCulture = value;
			}
		}

		/// <summary>
		/// "Lazy loader", specifically for this class, that allows us to work around
		/// deficiencies in NHibernate's handling of Hashtables.
		/// </summary>
		private IDictionary TemplatesSet {
			get {
				// Creating an empty dictionary on demand means Templates never wraps null.
				if (templatesSet == null) {
					templatesSet = new ListDictionary();
				}
				return templatesSet;
			}
			set {
				templatesSet = value;
				// Dropping the wrapper makes Templates rebuild it over the newly assigned
				// dictionary instead of keeping the old one.
				templates = null;
			}
		}

		/// <summary>
		/// All possible translations of the ReportTemplate.
		/// </summary>
		virtual public IDictionary<CultureInfo, ReportTemplate> Templates {
			get {
				if (templates == null) {
					templates = new IDictionaryWrapper<CultureInfo, ReportTemplate>(TemplatesSet);
				}
				return templates;
			}
		}
		
		/// <summary>
		/// The report template format.  Defines how the report will be assembled in
		/// XML format
		/// </summary>
		virtual public ReportTemplate Template {
			// The getter picks by PrimaryCulture's relevant cultures, but the setter stores under
			// the current thread UI culture, so a read after a write can return a different
			// translation.
			get { return GetMostRelevantLocalResource(Templates); }
			set { Templates[Thread.CurrentThread.CurrentUICulture] = value; }
		}
		
		/// <summary>
		/// Gets the name of the XPath mapped to this assessment that caches
		/// results in user state configurations.
		/// </summary>
		/// <returns>The name of the cached XPath execution data in user state.</returns>
		private string GetReportXPathCacheName() {
			// For Id 12 under en-US this yields "ReportXPath: 12 en-US", one key per assessment
			// and UI culture.
			return string.Concat(reportXPathCachePrefix, Id, " ", Thread.CurrentThread.CurrentUICulture.Name);
		}

		/// <summary>
		/// The minimum amount of (distinct) participants that must take this
		/// assessment in order to produce a report.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">0 or a negative number is
		/// specified, or the value exceeds MaxParticipants.</exception>
		virtual public int MinParticipants
		{
			get
			{
				return minParticipants;
			}
			set
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException(
						"MinParticipants", Resources.PositiveValueRequired
					);
				}
				// Because each setter checks the other bound, widening must go Max first: from
				// 1..1 to 3..5, set Max=5 then Min=3; setting Min=3 first throws. Narrowing goes
				// Min first.
				if (value > MaxParticipants) {
					throw new ArgumentOutOfRangeException(
						"MinParticipants", Resources.MinParticipantsBelowMax
						);
				}
				minParticipants = value;
			}
		}

		/// <summary>
		/// The maximum amount of (distinct) participants that may take this
		/// assessment in order to produce a report.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">0 or a negative number is
		/// specified.</exception>
		virtual public int MaxParticipants
		{
			get
			{
				return maxParticipants;
			}
			set
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException(
						"MaxParticipants", Resources.PositiveValueRequired
					);
				}
				if (value < MinParticipants) {
					throw new ArgumentOutOfRangeException(
						"MaxParticipants", Resources.MaxParticipantsAboveMin
					);
				}
				maxParticipants = value;
			}
		}

		/// <summary>
		/// The minimum amount of times a (distinct) participant must take this
		/// assessment.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">0 or a negative number is
		/// specified, or the value exceeds MaxEvalsPerParticipant.</exception>
		virtual public int MinEvalsPerParticipant
		{
			get
			{
				return minEvalsPerParticipant;
			}
			set
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException(
						"MinEvalsPerParticipant", Resources.PositiveValueRequired
					);
				}
				// Same ordering rule as MinParticipants: raise MaxEvalsPerParticipant before
				// raising this.
				if (value > MaxEvalsPerParticipant) {
					throw new ArgumentOutOfRangeException(
						"MinEvalsPerParticipant", Resources.MinEvaluationsPerParticipantBelowMax
					);
				}
				minEvalsPerParticipant = value;
			}
		}

		/// <summary>
		/// The maximum amount of times a (distinct) participant may take this
		/// assessment in order to factor into the final report.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">0 or a negative number is
		/// specified.</exception>
		virtual public int MaxEvalsPerParticipant
		{
			get
			{
				return maxEvalsPerParticipant;
			}
			set
			{
				if (value < 1) {
					throw new ArgumentOutOfRangeException(
						"MaxEvalsPerParticipant", Resources.PositiveValueRequired
					);
				}
				if (value < MinEvalsPerParticipant) {
					throw new ArgumentOutOfRangeException(
						"MaxEvalsPerParticipant", Resources.MaxEvaluationsPerParticipantAboveMin
					);
				}
				maxEvalsPerParticipant = value;
			}
		}

		/// <summary>
		/// Whether guest questionnaires are allowed for this assessment.
		/// </summary>
		virtual public bool AllowGuestQuestionnaires {
			get { return allowGuestQuestionnaires; }
			set { allowGuestQuestionnaires = value; }
		}
		#endregion
		
		#region Constructors
		public Assessment() {
		}
		#endregion
		
		#region Culture functions
		/// <summary>
		/// Subclasses can override this to change which cultures GetMostRelevantLocalResource
		/// tries.
		/// </summary>
		protected virtual CultureInfo[] GetRelevantCultures() {
			return CultureAssist.GetRelevantCultures(PrimaryCulture);
		}

		/// <summary>
		/// Returns an indexer value against the most relevant indexer in a dictionary of translations.
		/// </summary>
		/// <typeparam name="T">The type of object to return.</typeparam>
		/// <param name="dictionary">The dictionary of translations.</param>
		/// <returns>The matched member of the dictionary of translations.</returns>
		protected T GetMostRelevantLocalResource<T>(IDictionary<CultureInfo, T> dictionary) {
			return CultureAssist.GetMostRelevantLocalResource(dictionary, GetRelevantCultures());
		}
		#endregion
		
		#region Public Functions

		/// <summary>
		/// Produces a report based on the assessment, using data generated by all
		/// completed Questionnaires (that match the MinParticipants/MaxParticipants
		/// and MinEvalsPerParticipant/MaxEvalsPerParticipant properties filters).
		/// </summary>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException">The report template has not
		/// been set.</exception>
		virtual public Report ProduceReport() {
			// All preconditions are checked before a Report is built, so Report always receives an
			// assessment with a template, a questionnaire and a non-empty name.
			if (Template == null) {
				throw new InvalidOperationException(Resources.ReportTemplateRequired);
			}
			if (this.Questionnaire == null) {
				throw new InvalidOperationException(Resources.AssessmentAddedToQuestionnaireRequired);
			}
			// An empty name is rejected just like a null one.
			if (this.Name == null || this.Name.Length == 0) {
				throw new InvalidOperationException(Resources.AssessmentNameRequired);
			}
			return new Report(this);
		}
		#endregion

		#region IParentReferencingNode<Assessment,Questionnaire> Members

		/// <summary>
		/// The Questionnaire property's setter is private, so outside code assigns the field only
		/// through this explicit Parent member.
		/// </summary>
		Questionnaire IParentReferencingNode<Assessment, Questionnaire>.Parent {
			get { return questionnaire; }
			set { questionnaire = value; }
		}
		#endregion
		#region Hashing

		// Can't override the == and != operators, since NHibernate uses them for special things.
		public override bool Equals(object obj) {
			Assessment other = obj as Assessment;
			if (other == null) {
				return false;
			}
			// Id 0 marks an instance with no assigned Id, so two such instances are equal only by
			// reference.
			if (this.Id == 0 && other.Id == 0) {
				return ((object)this == (object)other);
			}
			return this.Id == other.Id;
		}

		public override int GetHashCode() {
			// The hash changes once Id is assigned, so an instance put in a hashed set before that
			// will not be found afterwards.
			if (this.Id == 0) {
				return base.GetHashCode();
			}
			return (MethodBase.GetCurrentMethod().DeclaringType.FullName
				+ "#" + this.Id).GetHashCode();
		}

		#endregion
	}
}
