namespace NAssess.Evaluating {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Globalization;
	using System.Reflection;
	using System.Xml;
	using System.Xml.XPath;
	using Iesi.Collections;
	using log4net;
	using MyNHibernateContrib.GenericCollections;
	using MyNHibernateContrib.TwoWayCollections;
	using NAssess.FollowUp;
	using NAssess.Reporting;

	public class Evaluation : IParentReferencingNode<Evaluation, Questionnaire>, IReferenceableParent<EvaluationTracker, Evaluation> {
		private int id;
		private Questionnaire questionnaire;
		private CultureInfo culture;
		private bool includeInDataSet = true;
		private bool consentGiven;
		/// <summary>
		/// Defaults to the local time at construction.
		/// </summary>
		private DateTime startDate = DateTime.Now;
		private DateTime? endDate;
		private HtmlRenderingEngine htmlEngine;
		private EventTracker followUpEvent;

		public virtual int Id {
			get { return id; }
			private set { id = value; }
		}

		public virtual Questionnaire Questionnaire {
			get { return questionnaire; }
			set { questionnaire = value; }
		}

		public virtual CultureInfo Culture {
			get { return culture; }
			set { culture = value; }
		}

		/// <summary>
		/// Gets the questionnaire's Codebook that this instance's culture applies to.
		/// </summary>
		public virtual Ddi Codebook {
			get {
				// Null when no questionnaire is set. When a culture is set, the culture-specific
				// codebook is used instead of the default.
				if (this.Questionnaire == null) return null;
				if (this.Culture != null)
					return this.Questionnaire.Codebooks[Culture];
				else
					return this.Questionnaire.Codebook;
			}
		}

		/// <summary>
		/// Gets/sets whether this <see cref="Evaluation"/> should be included
		/// as rows in the exported data set.  If false, then the row is not included, and does
		/// not factor into data set totals and percentages in a series.
		/// </summary>
		public virtual bool IncludeInDataSet {
			get { return includeInDataSet; }
			set { includeInDataSet = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the participant has
		/// consented to participate in this evaluation.
		/// </summary>
		public virtual bool ConsentGiven {
			get { return consentGiven; }
			set { consentGiven = value; }
		}

		/// <summary>
		/// Gets or sets the time when this evaluation was begun.
		/// </summary>
		/// <value>The start date.</value>
		public virtual DateTime StartDate {
			get { return startDate; }
			set { startDate = value; }
		}

		/// <summary>
		/// Gets or sets the time when this evaluation was completed.
		/// </summary>
		public virtual DateTime? EndDate {
			get { return endDate; }
			set {
				DateTime? originalValue = endDate;
				endDate = value;
				// Events fire only when the date changes between null and non-null. Replacing one
				// end date with another raises nothing.
				if (value.HasValue != originalValue.HasValue) {
					if (value.HasValue) {
						OnCompleted();
					} else {
						OnResume();
					}
				}
			}
		}

		/// <summary>
		/// Imports the end date.
		/// This method does NOT fire any events, though.
		/// </summary>
		/// <param name="endDate">The end date.</param>
		public virtual void ImportEndDate(DateTime endDate) {
			// Writes the field directly, so neither Completed nor Resume fires and follow-up
			// events are not hooked.
			this.endDate = endDate;
		}

		public TimeSpan? Duration {
			// Null until EndDate is set, because the subtraction is lifted over the nullable.
			get { return EndDate - StartDate; }
		}

		public bool IsCompleted {
			get { return EndDate.HasValue; }
			// Setting true on an already completed evaluation overwrites the end date with now but
			// raises no event.
			set { EndDate = value ? DateTime.Now : (DateTime?)null; }
		}

		/// <summary>
		/// Gets a value indicating whether a report can be generated for any evaluations in this Assessment category.
		/// </summary>
		/// <value><c>true</c> if a report can be generated for any evaluations in this Assessment category.; otherwise, <c>false</c>.</value>
		/// <remarks>
		/// A report can be generated if there is a finished evaluation,
		/// a template in the DB, etc.
		/// </remarks>
		public virtual bool IsReportAvailable {
			get {
				return this.IsCompleted && this.Questionnaire != null && this.Questionnaire.Assessments.Count > 0;
			}
		}

		public virtual HtmlRenderingEngine HtmlEngine {
			get {
				if (htmlEngine == null) {
					// A default engine is created on first use and given a back reference to this
					// evaluation.
					htmlEngine = new NAssess.Engines.Evaluation.StandardHtml();
					htmlEngine.Evaluation = this;
				}
				return htmlEngine;
			}
			set {
				if (value == null) throw new ArgumentNullException("HtmlEngine", Resources.HtmlEngineRequired);

				htmlEngine = value;
				// Every assigned engine is pointed back at this evaluation.
				htmlEngine.Evaluation = this;
			}
		}

		#region Page status

		public int PagesCount {
			get { return HtmlEngine.PagesCount; }
		}

		/// <summary>
		/// Gets the percentage of the specified page that has been filled out.
		/// </summary>
		/// <param name="page">The one-based page number.</param>
		/// <param name="totalQuestions">The total number of questions on this page.</param>
		/// <returns>The percentage (between 0 and 1) of this page that is completed.</returns>
		protected float PageCompletion(int page, out int totalQuestions) {
			string[] questions = Codebook.GetVarListForPage(page, false);
			totalQuestions = questions.Length;
			// A page with no questions throws here rather than dividing by zero, so
			// AmountCompleted also throws if any page is empty.
			if (questions.Length == 0) {
				throw new InvalidOperationException(Resources.NoQuestionsOnPage);
			}

			int filledQuestions = 0;
			foreach (string varName in questions) {
				// A null response counts as unanswered.
				if (Responses[varName] != null) filledQuestions++;
			}

			return (float)filledQuestions / questions.Length;
		}

		/// <summary>
		/// Gets the percentage of the specified page that has been filled out.
		/// </summary>
		/// <param name="page">The one-based page number.</param>
		/// <returns>The percentage (between 0 and 1) of this page that is completed.</returns>
		public float PageCompletion(int page) {
			int total;
			return this.PageCompletion(page, out total);
		}

		/// <summary>
		/// Gets a percentage that has been filled out.
		/// </summary>
		/// <value>The percentage (between 0 and 1) of this copy of the questionnaire that is completed.</value>
		public float AmountCompleted {
			get {
				int pages = PagesCount;
				int questionsCompleted = 0;
				// Starting at 1 means zero pages reports fully completed. The first page's weight
				// of 0 cancels this value out otherwise.
				float percentageCompleted = 1;
				for (int p = 1; p <= pages; p++) {
					int totalQuestionsOnPage;
					float pageCompletion = PageCompletion(p, out totalQuestionsOnPage);
					// Running weighted average over pages, weighted by each page's question count.
					// Example: page 1 has 4 questions with 2 answered (0.5) and page 2 has 6 with
					// all answered (1.0). After page 1 it is (1*0 + 0.5*4)/4 = 0.5, and after page
					// 2 it is (0.5*4 + 1.0*6)/10 = 0.8.
					percentageCompleted = (percentageCompleted * questionsCompleted + pageCompletion * totalQuestionsOnPage) / (questionsCompleted + totalQuestionsOnPage);
					questionsCompleted += totalQuestionsOnPage;
				}

				return percentageCompleted;
			}
		}

		#endregion

		public virtual EventTracker FollowUpEvent {
			get { return followUpEvent; }
			protected internal set { followUpEvent = value; }
		}

		#region Completed, Resumed events

		public event EventHandler Completed;
		public event EventHandler Resume;

		protected virtual void OnCompleted() {
			// Hooking happens before handlers run, so handlers see the study's events already
			// registered.
			this.EnsureFollowUpStudyEventsHooked();

			EventHandler completeEvent = this.Completed;
			if (completeEvent != null) completeEvent(this, null);
		}

		/// <summary>
		/// Ensures that the activity's parent studies have had its child event lists
		/// hooked to to automatically release activities when those events arrive.
		/// </summary>
		private void EnsureFollowUpStudyEventsHooked() {
			if (this.FollowUpEvent != null) {
				/// This will automatically register the events after the study
				/// has had them loaded (from lazy loading).
				Study unused = this.FollowUpEvent.Study;
			}
		}

		protected virtual void OnResume() {
			EventHandler resumeEvent = this.Resume;
			if (resumeEvent != null) resumeEvent(this, null);
		}

		#endregion

		#region Response set

		private IDictionary responses;
		private EvaluationResponses typedResponsesWrapper;

		/// <summary>
		/// Gets the IDictionary that stores the Responses.
		/// </summary>
		private IDictionary ResponsesSet {
			get {
				if (responses == null) responses = new HybridDictionary();
				return responses;
			}
			set {
				responses = value;
				// The wrapper is dropped so the next Responses access wraps the new dictionary
				// instead of the old one.
				typedResponsesWrapper = null;
			}
		}

		/// <summary>
		/// Gets or sets an EvaluationResponses wrapper for the Responses set.
		/// </summary>
		public virtual EvaluationResponses Responses {
			get {
				if (typedResponsesWrapper == null)
					typedResponsesWrapper = new EvaluationResponses(this, ResponsesSet);
				return typedResponsesWrapper;
			}
		}

		/// <summary>
		/// Gets or sets the response data in an untyped dictionary.
		/// </summary>
		private IDictionary UntypedResponses {
			get {
				// Returns a copy, so changes to it do not affect the stored responses.
				IDictionary untypedDictionary = new HybridDictionary(Responses.Count);
				foreach (KeyValuePair<string, object> entry in Responses) {
					untypedDictionary.Add(entry.Key, entry.Value);
				}

				return untypedDictionary;
			}
			set {
				// Replaces all responses. Every key in the incoming dictionary must be a string or
				// the cast throws.
				Responses.Clear();
				foreach (DictionaryEntry entry in value) {
					Responses.Add((string)entry.Key, entry.Value);
				}
			}
		}

		#endregion

		private ISet followUpsSet;
		private ITwoWayCollection<EvaluationTracker, Evaluation> followUps;

		/// <summary>
		/// Gets/sets the backing collection that holds the set of any
		/// <see cref="FollowUpEvaluation"/> instances linked to the evaluation.
		/// </summary>
		private ISet FollowUpsSet {
			get {
				if (followUpsSet == null) followUpsSet = new ListSet();
				return followUpsSet;
			}
			// The two-way wrapper is dropped so it is rebuilt over the replacement set.
			set { followUpsSet = value; followUps = null; }
		}

		public virtual ITwoWayCollection<EvaluationTracker, Evaluation> FollowUps {
			get {
				if (followUps == null) followUps = new TwoWaySet<EvaluationTracker, Evaluation>(this, FollowUpsSet);
				return followUps;
			}
		}

		private EvaluationScales scales;

		public virtual EvaluationScales Scales {
			get {
				if (scales == null) {
					scales = new EvaluationScales(this);
				}
				return scales;
			}
		}

		public void ToHtml(int page, XmlWriter writer) {
			HtmlEngine.ToHtml(page, writer);
		}

		public string ToHtml(int page) {
			return HtmlEngine.ToHtml(page);
		}

		#region Follow-up

		/// <summary>
		/// Registers this evaluation for any and all appropriate follow-up studies.
		/// </summary>
		/// <remarks>
		/// <list type="number">
		/// <item><description>
		/// If the evaluation previously was linked to an exclusive follow-up study,
		/// and that study has not yet begun, all previously linked studies will be
		/// unregistered to allow this newly qualifying study to be established.
		/// </description></item>
		/// <item><description>
		/// If several exclusive studies qualify, then the study with the highest
		/// priority will be the one to apply.
		/// </description></item>
		/// </list>
		/// </remarks>
		/// <returns><c>true</c> if some follow-up studies were linked up to this evaluation, <c>false</c> otherwise.</returns>
		public bool RegisterForFollowUps(INAssessManager manager) {
			if (manager == null) throw new ArgumentNullException("manager");
			// Qualification is evaluated only against completed evaluations.
			if (!IsCompleted) throw new InvalidOperationException("Evaluation.IsCompleted must be true before follow-ups can be registered.");

			bool newTrackersFormed = false;
			List<Study> nonExclusiveStudies = new List<Study>(3);
			Study exclusiveStudy = null;

			// Determine which studies qualify for this evaluation,
			// and tease them out into two separate spaces -- the exclusive (if any)
			// and what nonexclusive studies that exist (which run simultaneously).
			foreach (Study study in manager.GetStudies()) {
				if (study.Qualifies(this)) {
					if (study.IsExclusive) {
						if (exclusiveStudy == null) {
							exclusiveStudy = study;
						} else if (exclusiveStudy.Priority < study.Priority) {
							exclusiveStudy = study;
						}
					} else {
						nonExclusiveStudies.Add(study);
					}
				}
			}

			// When an exclusive study qualifies but existing trackers cannot be cleared, the
			// non-exclusive studies are tracked instead.
			if (exclusiveStudy != null && ClearAnyExistingTrackersIfPossible()) {
				exclusiveStudy.Track(this);
				newTrackersFormed = true;
			} else {
				foreach (Study study in nonExclusiveStudies) {
					study.Track(this);
				}
				// True only if at least one non-exclusive study was tracked.
				newTrackersFormed = nonExclusiveStudies.Count > 0;
			}

			return newTrackersFormed;
		}

		/// <summary>
		/// Clears any existing trackers for this session, but only if doing so is not destructive.
		/// </summary>
		/// <returns><c>true</c> if any existing trackers were cleared; <c>false</c> otherwise.</returns>
		private bool ClearAnyExistingTrackersIfPossible() {
			// With nothing to clear, the exclusive study may always proceed.
			if (this.FollowUps.Count == 0) return true;

			// First, make sure none of the existing studies has had any events *completed* before
			// we commit to eliminating them all.
			foreach (EvaluationTracker tracker in this.FollowUps) {
				// A tracker counts as started if it has more than one tracked event, or a single
				// event that has been responded to. One started tracker blocks clearing all of
				// them.
				if (tracker.TrackedEvents.Count > 1 ||
					(tracker.TrackedEvents.Count == 1 && tracker.TrackedEvents[0].RespondedDate.HasValue)) {
					// This study has essentially finished an event, so it's not safe to clear it
					// without causing changes in what's expected.
					return false;
				}
			}

			// Now we know we're safe to destroy the existing trackers.
			foreach (EvaluationTracker tracker in this.FollowUps) {
				// Each tracker is removed from its study's side before this side is cleared,
				// keeping both ends of the relationship consistent.
				tracker.Study.Trackers.Remove(tracker);
			}
			this.FollowUps.Clear();

			return true;
		}

		#endregion

		#region IReferenceableParent<EvaluationTracker, Evaluation> Members

		Questionnaire IParentReferencingNode<Evaluation, Questionnaire>.Parent {
			get { return questionnaire; }
			set { questionnaire = value; }
		}

		ITwoWayCollection<EvaluationTracker, Evaluation> IReferenceableParent<EvaluationTracker, Evaluation>.ContainingCollection {
			get { return this.FollowUps; }
		}

		#endregion

		public override bool Equals(object obj) {
			Evaluation other = obj as Evaluation;
			if (other == null) return false;

			// If both have not been saved yet, then compare with a reference compare
			else if (this.Id == 0 && other.Id == 0) return this == other;

			// Otherwise, we can always compare with simple IDs.
			else return this.Id == other.Id;
		}

		public override int GetHashCode() {
			// Unsaved instances hash by reference, so the hash code changes once Id is assigned.
			if (this.Id == 0)
				return base.GetHashCode();
			else
				return (MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + this.Id.ToString()).GetHashCode();
		}

		public class EvaluationScales {
			protected Evaluation Evaluation;

			internal EvaluationScales(Evaluation evaluation) {
				this.Evaluation = evaluation;
			}

			/// <summary>
			/// Gets the number of scales in this questionnaire.
			/// </summary>
			public int Count {
				get {
					return this.Evaluation.Codebook.FindAllScales().Count;
				}
			}

			/// <summary>
			/// Gets the average value of all the questions in this scale, with appropriate reverses
			/// given its <see cref="QuestionScales"/>.
			/// </summary>
			/// <param name="scaleId">The ID of the scale.</param>
			/// <returns>
			/// An average scale value if any questions in the scale are answered.
			/// If no questions in the scale are answered, then <c>float.NaN</c> is returned.
			/// </returns>
			public float this[string scaleId] {
				get {
					return this.ScaleAverage(this.Evaluation.Codebook.FindScaleById(scaleId));
				}
			}

			/// <summary>
			/// Supports foreach by pattern: this type exposes MoveNext and Current without
			/// implementing IEnumerable.
			/// </summary>
			public virtual Enumerator GetEnumerator() {
				return new Enumerator(this);
			}

			/// <summary>
			/// Gets this Questionnaire's scales as its XML representation
			/// in the datafile.
			/// </summary>
			/// <param name="docSource">The document from which any XmlNode must be instantiated.</param>
			/// <returns>A scales XmlNode.</returns>
			/// <example><code>
			/// <![CDATA[<scales scale1="54.5454" scale2="99" />]]></code></example>
			public virtual XmlNode ToXml(XmlDocument docSource) {
				// With no document given, the node belongs to a fresh document. It is never
				// appended to any document here.
				XmlDocument doc = (docSource != null) ? docSource : new XmlDocument();
				XmlNode element = doc.CreateElement("scales");

				foreach (Enumerator.Scale scale in this) {
					XmlAttribute attr = doc.CreateAttribute(scale.Name);
					// Scales with no answered questions (NaN) are left out of the element
					// entirely, not written as empty attributes.
					if (!float.IsNaN(scale.Value)) {
						// Invariant culture keeps the decimal separator stable regardless of the
						// evaluation's culture.
						attr.Value = scale.Value.ToString(CultureInfo.InvariantCulture);
						element.Attributes.Append(attr);
					}
				}

				return element;
			}

			protected float ScaleAverage(XPathNavigator scaleNode) {
				if (scaleNode == null) throw new ArgumentNullException("scaleNode");

				XPathNavigator[] allvars;
				StringCollection reverseVars;
				Evaluation.Codebook.GetAllVariablesInScale(scaleNode, out allvars, out reverseVars);
				int totalQuestions = 0;
				float total = 0;

				foreach (XPathNavigator variableNode in allvars) {
					// Responses are looked up by the variable's name, while reversal is decided by
					// its ID.
					object nullableResponse = Evaluation.Responses[variableNode.GetAttribute("name", "")];
					if (nullableResponse != null) {
						float responseValue = System.Convert.ToSingle(nullableResponse);
						// Negative responses are excluded from both the total and the count.
						if (!(responseValue < 0)) {
							total += reverseVars.Contains(variableNode.GetAttribute("ID", "")) ? ReverseVariableValue(variableNode, responseValue) : responseValue;
							totalQuestions++;
						}
					}
				}

				// NaN signals that no usable answers exist, and ToXml relies on it to skip the
				// scale.
				if (totalQuestions == 0) return float.NaN;

				return total / totalQuestions;
			}

			protected static float ReverseVariableValue(XPathNavigator var, float value) {
				if (var == null) throw new ArgumentNullException("var");

				XPathNavigator rangeNode = Ddi.SelectSingleNode("ddi:valrng/ddi:range[@min][@max]", var);
				// Reversal needs both min and max on a range element, otherwise it throws.
				if (rangeNode == null) throw new ApplicationException("No range available to use to reverse the scale.");
				float rangeMin = Convert.ToSingle(rangeNode.GetAttribute("min", ""));
				float rangeMax = Convert.ToSingle(rangeNode.GetAttribute("max", ""));

				// Values outside the declared range throw rather than being clamped.
				if (value < rangeMin || value > rangeMax) {
					throw new ArgumentOutOfRangeException("value", value, string.Format(Resources.ValueOutsideReversibleRange, var.GetAttribute("ID", ""), rangeMin, rangeMax));
				}

				// Reverse the score.
				return rangeMin + rangeMax - value;
			}

			public class Enumerator {
				private EvaluationScales es;
				protected int index;
				protected readonly int count;

				protected internal Enumerator(EvaluationScales es) {
					if (es == null) {
						throw new ArgumentNullException("es");
					}

					this.es = es;
					count = es.Count;
				}

				public bool MoveNext() {
					// Scale indexes are one-based. The index starts at 0, so the first MoveNext
					// moves to 1. Count is fixed when the enumerator is created.
					index++;
					return index <= count;
				}

				public Scale Current {
					get {
						// Each access to Current looks up the scale and recomputes its average.
						XPathNavigator currentScaleNode = es.Evaluation.Codebook.FindScaleByIndex(index);
						return new Scale(currentScaleNode.GetAttribute("ID", ""), es[currentScaleNode.GetAttribute("ID", "")]);
					}
				}

				public class Scale {
					private string name;
					private float value;

					public Scale(string name, float value) {
						this.name = name;
						this.value = value;
					}

					public string Name {
						get { return name; }
					}

					public float Value {
						get { return value; }
					}
				}
			}
		}
	}
}
