namespace NAssess.Evaluating {
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Xml;
	using System.Xml.XPath;
	using MyNHibernateContrib.GenericCollections;
	using NAssess.Reporting;
	using NerdBank.Tools;

	/// <summary>
	/// Responses keyed by variable name and stored as strings. When a codebook is present, every
	/// key must be one of its variables and values pass through PrepareDataValue on both read and
	/// write.
	/// </summary>
	public class EvaluationResponses : IDictionaryWrapper<string, object> {
		private Evaluation evaluation;
		private bool inBatchChangeMode;

		/// <summary>
		/// Initializes a new instance of the <see cref="EvaluationResponses"/> class
		/// in preparation for use by NHibernate.
		/// </summary>
		protected internal EvaluationResponses(Evaluation evaluation, System.Collections.IDictionary dictionary)
			: base(dictionary) {
			if (evaluation == null) throw new ArgumentNullException("evaluation");

			this.Evaluation = evaluation;
		}

		/// <summary>
		/// Gets or sets the <see cref="Evaluation"/> instance that
		/// these Responses apply to.
		/// </summary>
		protected Evaluation Evaluation {
			get { return evaluation; }
			private set { evaluation = value; }
		}

		/// <summary>
		/// Gets or sets the codebook that the evaluation question being answered exists within.
		/// </summary>
		/// <value>The codebook.</value>
		protected Ddi Codebook {
			get { return (this.Evaluation != null) ? this.Evaluation.Codebook : null; }
		}

		#region IDictionaryWrapper<string, object> Members

		public object this[string variableName] {
			get {
				if (variableName == null) throw new ArgumentNullException("variableName");

				if (Codebook != null) {
					if (!Codebook.ContainsVariable(variableName))
						throw new ArgumentOutOfRangeException("variableName", variableName, Resources.VariableNotFound);

					if (!base.ContainsKey(variableName))
						return null;

					return Codebook.PrepareDataValue(variableName, base[variableName]);
				} else {
					if (!base.ContainsKey(variableName))
						return null;

					return base[variableName];
				}
			}
			set {
				if (variableName == null) throw new ArgumentNullException("variableName");

				if (Codebook != null) {
					if (!Codebook.ContainsVariable(variableName))
						throw new ArgumentOutOfRangeException("variableName", variableName, Resources.VariableNotFound);

					Codebook.CheckConstraints(variableName, value);

					// A null value, or one whose string form is empty, removes the entry instead
					// of storing an empty string, so reading it back yields null. CheckConstraints
					// runs first, so a value that fails it leaves the stored response untouched.
					if (value != null && value.ToString().Length > 0) {
						base[variableName] = Convert.ToString(Codebook.PrepareDataValue(variableName, value));
					} else {
						if (base.ContainsKey(variableName)) base.Remove(variableName);
					}
				} else {
					if (value != null && value.ToString().Length > 0) {
						base[variableName] = Convert.ToString(value);
					} else {
						if (base.ContainsKey(variableName)) base.Remove(variableName);
					}
				}

				// Inside FromXml and FromHtml this per-variable event is suppressed; those methods
				// raise a single Changed event with all the names instead.
				if (!inBatchChangeMode) OnChanged(new string[] { variableName });
			}
		}

		#endregion

		#region Changed event

		/// <summary>
		/// The type of events that this class raises as the <see cref="Changed"/> event.
		/// </summary>
		public delegate void ResponsesChangedEventHandler(Evaluation sender, string[] variableNames);

		/// <summary>
		/// Fires when one or more of the questions have new answers.
		/// </summary>
		public event ResponsesChangedEventHandler Changed;

		protected void OnChanged(string[] variableNames) {
			ResponsesChangedEventHandler changedEvent = this.Changed;
			if (changedEvent != null) changedEvent(this.Evaluation, variableNames);
		}

		#endregion

		/// <summary>
		/// Gets a serialization of the Responses in their
		/// "datafile" format, without the definitions they're tied to.
		/// </summary>
		/// <example><code><![CDATA[
		/// <responses var1="value" />
		/// ]]></code></example>
		/// <param name="docSource">The document from which any XmlNode must be instantiated.</param>
		/// <returns>A responses XmlNode.</returns>
		public virtual XmlNode ToXml(XmlDocument docSource) {
			XmlDocument doc = docSource ?? new XmlDocument();
			XmlNode node = doc.CreateElement("responses");

			if (Codebook == null) {
				foreach (KeyValuePair<string, object> response in this)
					node.Attributes.Append(doc.CreateAttribute(response.Key)).Value = response.Value.ToString();
				return node;
			}

			XPathNodeIterator evaluationVariables = Codebook.Select("/ddi:codeBook/ddi:dataDscr/ddi:var[@name]");
			while (evaluationVariables.MoveNext()) {
				XPathNavigator currentVariable = evaluationVariables.Current;
				XmlAttribute attr = doc.CreateAttribute(currentVariable.GetAttribute("name", ""));
				// Reading through the indexer returns codebook-prepared values. Variables with no
				// response produce no attribute.
				object val = this[attr.Name];
				if (val != null) {
					attr.Value = val.ToString();
					node.Attributes.Append(attr);
				}
			}

			return node;
		}

		/// <summary>
		/// Restores the responses from the XML representation.
		/// </summary>
		/// <param name="node">The XML node, as it would come
		/// from a call to <see cref="ToXml"/>.</param>
		public virtual void FromXml(XmlNode node) {
			// Only an empty "responses" element is accepted, because values travel as its
			// attributes.
			if (node.HasChildNodes || node.Name != "responses") {
				throw new ArgumentException("Responses not provided in required schema.", "node");
			}

			// The flag is reset in finally, so an exception part way through never leaves Changed
			// events suppressed.
			lock (this) {
				try {
					/// Turn on batch change mode to avoid firing this.Changed event a bunch of times.
					inBatchChangeMode = true;

					List<string> namesAdded = new List<string>(node.Attributes.Count);
					foreach (XmlNode attr in node.Attributes) {
						// An empty attribute becomes null, which removes that response, but its
						// name is still reported as changed.
						this[attr.Name] = attr.Value == "" ? null : attr.Value;
						namesAdded.Add(attr.Name);
					}

					OnChanged(namesAdded.ToArray());
				} finally {
					inBatchChangeMode = false;
				}
			}
		}

		/// <summary>
		/// Updates this set of responses with what was posted on
		/// the current HTTP request.
		/// </summary>
		/// <returns>The set of variable names that she system could not recognize in the request.</returns>
		public string[] FromHtml() {
			HttpContext context = HttpContext.Current;
			if (context == null)
				throw new InvalidOperationException("No context page postback could be detected.");

			HttpRequest request = context.Request;
			if (request.Form["VarNamesHint"] == null)
				throw new InvalidOperationException("No VarNamesHint incoming field could be found.");

			List<string> unrecognizedNames = new List<string>();
			lock (this) {
				try {
					/// Turn on batch change mode to avoid firing this.Changed event a bunch of times.
					inBatchChangeMode = true;

					string[] incomingVars = StringUtilities.Tokenize(request.Form["VarNamesHint"]);
					List<string> recognizedNames = new List<string>(incomingVars.Length);
					foreach (string varName in incomingVars) {
						try {
							// The indexer throws ArgumentOutOfRangeException for a name the
							// codebook lacks. Such names are collected and returned without
							// aborting the rest of the batch.
							this[varName] = Codebook != null ? Codebook.PrepareDataValue(varName, request.Form[varName]) : request.Form[varName];
							recognizedNames.Add(varName);
						} catch (ArgumentOutOfRangeException) {
							unrecognizedNames.Add(varName);
						}
					}

					OnChanged(recognizedNames.ToArray());
				} finally {
					inBatchChangeMode = false;
				}
			}

			return unrecognizedNames.ToArray();
		}
	}
}
