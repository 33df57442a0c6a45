using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;


using NAssess.Evaluating;
using System.Text.RegularExpressions;
using System.Resources;

namespace NAssess.Web {
	/// <summary>
	/// Web control that renders one page of an Evaluation as HTML and, on postback, reads the
	/// responses back and can save them through Manager.
	/// </summary>
	[
	ToolboxData("<{0}:EvaluationArea runat=server></{0}:EvaluationArea>"),
	DefaultProperty("PageNumber"),
	PersistChildren(false),
	Designer(typeof(AreaDesigner))
	]
	public class EvaluationArea : WebControl {
		#region embedded controls

		protected readonly NerdBank.Tools.CultureAssist CultureAssist;

		protected Literal EvaluationLiteral;
		protected CustomValidator validator;
		protected Label IntroduceBadInputFieldsLabel;
		protected Label FieldsWithErrorsListLabel;

		#endregion
		/// <summary>
		/// Set only by SaveResponses; stays false until a save finds bad input.
		/// </summary>
		private bool isInErrorState;

		#region property variables
		/// <summary>
		/// The name of the resource to be returned in place of the questionnaire's HTML when the questionnaire is null.
		/// </summary>
		private const string NoQuestionnaireSpecifiedResource = "NoQuestionnaireSpecified";
		/// <summary>
		/// The name of the resource to be used in place of HTML at design time.
		/// </summary>
		private const string NoRenderAtDesignTimeResource = "NoRenderAtDesignTime";

		/// <summary>
		/// Keys under which these properties live in ViewState; renaming one loses values posted
		/// back from pages rendered with the old key.
		/// </summary>
		private const string GroupOptionsOnLeftViewStateName = "EMARGroupOptionsOnLeft";
		private const string GroupOptionsFrequencyViewStateName = "EMARGroupOptionsFrequency";
		private const string IncludeClientValidationViewStateName = "EMARIncludeClientValidation";

		private const string PageNumberViewStateName = "EMARPageNumber";
		private const int PageNumberDefault = 1;

		private const string EntryErrorMessageViewStateName = "EMAREntryErrorMessage";
		private const string EntryErrorMessageDefault = "Correct entry errors before continuing.";

		private const string IntroduceBadInputFieldsMessageViewStateName = "EMARIntroduceBadInputFieldsMessage";
		private const string IntroduceBadInputFieldsMessageDefault = "The following fields had errors in them: ";

		/// <summary>
		/// Kept in a field rather than ViewState, so a value set from code does not survive a
		/// postback.
		/// </summary>
		private bool autoSave = AutoSaveDefault;
		private const bool AutoSaveDefault = true;

		public const string WebDirectUrlViewStateName = "EMARWebDirectUrl";
		private const string WebDirectUrlDefault = null;

		private INAssessManager manager;
		/// <summary>
		/// Cached copy of the ViewState entry; 0 means no evaluation or not yet read.
		/// </summary>
		private int evaluationId;

		private const string EvaluationIdViewState = "EMAREvaluationId";
		private Evaluation evaluation;

		#endregion

		public EvaluationArea() {
			this.CultureAssist = new NerdBank.Tools.CultureAssist(this);
		}
		
		#region initialization

		protected override void OnInit(EventArgs e) {
			// Children are added in this order, so the validator renders first, then the error
			// list, then the questionnaire HTML.
			base.OnInit(e);
			this.AddAspNetValidationControl();
			this.AddBadInputFieldsListControls();
			this.AddEvaluationHtmlPlaceHolderControl();
		}

		private void AddAspNetValidationControl() {
			validator = new CustomValidator();
			validator.ClientValidationFunction = "dotNetSubmit";
			// Takes the message as it stands at OnInit; the EntryErrorMessage setter keeps it
			// current afterwards.
			validator.ErrorMessage = this.EntryErrorMessage;
			validator.Display = ValidatorDisplay.Dynamic;
			validator.Visible = !this.DesignMode;
			this.Controls.Add(validator);
		}
		private void AddEvaluationHtmlPlaceHolderControl() {
			this.EvaluationLiteral = new Literal();
			this.EvaluationLiteral.ID = "phEvaluationHtml";
			// Placeholder text, replaced by the page's HTML in OnPreRender when an evaluation is
			// present.
			this.EvaluationLiteral.Text = this.CultureAssist.GetResourceString(this.DesignMode ? NoRenderAtDesignTimeResource : NoQuestionnaireSpecifiedResource);
			// Not kept in ViewState, as the HTML is rebuilt on every request.
			this.EvaluationLiteral.EnableViewState = false;
			Controls.Add(this.EvaluationLiteral);
		}
		private void AddBadInputFieldsListControls() {
			this.IntroduceBadInputFieldsLabel = new Label();
			this.FieldsWithErrorsListLabel = new Label();

			this.IntroduceBadInputFieldsLabel.Text = this.IntroduceBadInputFieldsMessage;
			this.IntroduceBadInputFieldsLabel.Visible = false;
			this.FieldsWithErrorsListLabel.Visible = false;
			this.FieldsWithErrorsListLabel.EnableViewState = false;

			Controls.Add(this.IntroduceBadInputFieldsLabel);
			Controls.Add(this.FieldsWithErrorsListLabel);
		}

		#endregion

		#region Properties

		[Category("Appearance"), Bindable(true), DefaultValue(true),
		Description("Whether matrix question groups will have options on the right of the questions rather than the left.")]
		public bool GroupOptionsOnLeft {
			get {
				bool defaultValue = true;
				// The default follows the questionnaire once an evaluation is available; a value
				// stored in ViewState overrides it. Reading Evaluation may load it through
				// Manager.
				if (this.Evaluation != null && this.Evaluation.Questionnaire != null) {
					defaultValue = this.Evaluation.Questionnaire.GroupOptionsOnLeft;
				}
				return (bool)GetViewState(GroupOptionsOnLeftViewStateName, defaultValue);
			}
			set { ViewState[GroupOptionsOnLeftViewStateName] = value; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue(4),
		Description("How many rows to render between response labels.")]
		public int GroupOptionsFrequency {
			get {
				int defaultValue = 4;
				if (this.Evaluation != null && this.Evaluation.Questionnaire != null) {
					defaultValue = this.Evaluation.Questionnaire.GroupOptionsFrequency;
				}
				return (int)GetViewState(GroupOptionsFrequencyViewStateName, defaultValue);
			}
			set {
				ViewState[GroupOptionsFrequencyViewStateName] = value;
			}
		}

		[Category("Behavior"), Bindable(true), DefaultValue(true),
		Description("Whether client-side data validation scripts are used.")]
		public bool IncludeClientValidation {
			get { return (bool)GetViewState(IncludeClientValidationViewStateName, true); }
			set { ViewState[IncludeClientValidationViewStateName] = value; }
		}

		//The page number shown
		[Category("Appearance"), Bindable(true), DefaultValue(PageNumberDefault),
		Description("The page of the questionnaire to display.")]
		public int PageNumber {
			get {
				if (this.ViewState[PageNumberViewStateName] != null) {
					return ((int)(this.ViewState[PageNumberViewStateName]));
				}
				return PageNumberDefault;
			}
			set {
				// Pages are numbered from 1.
				if (value < 1) {
					throw new ArgumentOutOfRangeException("PageNumber", value, Resources.PositiveNumberRequired);
				}
				// The upper bound is checked only when an evaluation is available.
				if (this.Evaluation != null && value > this.Evaluation.PagesCount) {
					throw new ArgumentOutOfRangeException("PageNumber", value, Resources.PageOutOfRange);
				}
				this.ViewState[PageNumberViewStateName] = value;
				// Raised on every set, even when the number is unchanged.
				this.OnPageNumberChanged();
			}
		}

		///<summary>
		/// This is the message provided to the client when the client leaves
		/// a response blank.
		/// </summary>
		[Category("Messages"), Bindable(true), DefaultValue(EntryErrorMessageDefault), Localizable(true), Description("The error message to display to the user when some questions are left blank or mis-input.")]
		public string EntryErrorMessage {
			get { return (string)GetViewState(EntryErrorMessageViewStateName, EntryErrorMessageDefault); }
			set {
				ViewState[EntryErrorMessageViewStateName] = value;
				if (validator != null) {
					validator.ErrorMessage = value;
				}
			}
		}

		/// <summary>
		/// The message displayed to the client to introduce the list of fields he has filled in incorrectly.
		/// </summary>
		[Category("Messages"), Bindable(true), DefaultValue(IntroduceBadInputFieldsMessageDefault), Localizable(true), Description("The message to introduce the list of fields with bad input in them.")]
		public string IntroduceBadInputFieldsMessage {
			get { return (string)GetViewState(IntroduceBadInputFieldsMessageViewStateName, IntroduceBadInputFieldsMessageDefault); }
			set {
				this.ViewState[IntroduceBadInputFieldsMessageViewStateName] = value;
				if (this.IntroduceBadInputFieldsLabel != null) {
					this.IntroduceBadInputFieldsLabel.Text = value;
				}
			}
		}

		/// <summary>
		/// Whether to save the responses on every postback.
		/// </summary>
		[Category("Behavior"), Bindable(true), DefaultValue(AutoSaveDefault), Description("Whether the evaluation responses are automatically saved on every postback.")]
		public bool AutoSave {
			get { return this.autoSave; }
			set { this.autoSave = value; }
		}

		/// <summary>
		/// Provides a url for the NAssess.WebDirect web service to locate
		/// data for the questionnaire.
		/// </summary>
		/// <remarks>No webDirect service is necessary for this function, and
		/// is only one option.</remarks>
		[Category("Behavior"), Bindable(true), DefaultValue(WebDirectUrlDefault), Description("The Url to the WebDirect accessor on the web site.")]
		public string WebDirectUrl {
			get { return (string)GetViewState(WebDirectUrlViewStateName, WebDirectUrlDefault); }
			set {
				if (value != null && value.Length == 0) {
					// Empty text is stored as null, so both read back as null.
					value = null;
				}
				// Validated before storing, so a rejected URL leaves the previous value in place.
				ValidateWebDirectUrl(value);
				ViewState[WebDirectUrlViewStateName] = value;
			}
		}

		[Browsable(false)]
		public bool IsInErrorState {
			get { return this.isInErrorState; }
		}

		[Browsable(false)]
		public INAssessManager Manager {
			get { return manager; }
			set { this.manager = value; }
		}

		/// <summary>
		/// Gets or sets the id of the <see cref="Evaluation"/> shown in this control.
		/// </summary>
		[Browsable(false)]
		private int EvaluationId {
			get {
				// Read from ViewState lazily; while the field is 0 it is looked up again on each
				// read.
				if (this.evaluationId == 0 && ViewState[EvaluationIdViewState] != null) {
					this.evaluationId = (int)ViewState[EvaluationIdViewState];
				}
				return this.evaluationId;
			}
			set {
				// Setting the same id neither fetches nor stores anything.
				if (value == evaluationId) { return; } //value unchanged
				if (value < 0) {
					throw new ArgumentOutOfRangeException("EvaluationId", value, Resources.NonNegativeNumberRequired);
				}

				//do a look up in the database to see if the id is OK and to get the evaluation object
				Evaluation ev = null;
				// Fetched before anything is changed, so a lookup that throws leaves the id
				// unchanged.
				if (this.Manager != null && value > 0) {
					ev = this.Manager.GetEvaluation(value);
				}

				//only after we validate, do we save it
				this.evaluationId = value;
				// An evaluation already held with this Id is kept, so the object passed to the
				// Evaluation setter is not replaced by the fresh lookup.
				if (this.evaluation == null || (this.evaluation != null && this.evaluation.Id != value)) {
					this.evaluation = ev;
				}
				this.ViewState[EvaluationIdViewState] = value;
			}
		}

		/// <summary>
		/// Gets or sets the evaluation containing all the questions and responses to be displayed in this control.
		/// </summary>
		[Browsable(false)]
		public Evaluation Evaluation {
			get {
				if (this.evaluation == null && this.Manager != null && this.EvaluationId > 0) {
					this.evaluation = this.Manager.GetEvaluation(this.EvaluationId);
				}
				return this.evaluation;
			}
			set {
				if (value != null && value.Id < 1) { //if we allow 0 or (negative id) through, we allow the control to save evals that have no persistent counterpart.
					throw new ArgumentException(Resources.EvaluationIdMustBePositive);
				}
				this.evaluation = value;
				// Setting null stores id 0, which reads back as no evaluation.
				this.EvaluationId = evaluation != null ? evaluation.Id : 0;
			}
		}
		
		#endregion
		#region Unsupported error inherited properties



		#region Unsupported inherited properties
		[Browsable(false), Bindable(false)]
		public override string AccessKey {
			get {return base.AccessKey;}
			set {base.AccessKey = value;}
		}
		[Browsable(false), Bindable(false)]
		public override Unit Height {
			get {return base.Height;}
			set {base.Height = value;}
		}
		[Browsable(false), Bindable(false)]
		public override Unit Width {
			get {return base.Width;}
			set {base.Width = value;}
		}
		[Browsable(false), Bindable(false)]
		public override string ToolTip {
			get {return base.ToolTip;}
			set {base.ToolTip = value;}
		}
		[Browsable(false), Bindable(false)]
		public override FontInfo Font {
			get {return base.Font;}
		}
		[Browsable(false), Bindable(false)]
		public override Color ForeColor {
			get {return base.ForeColor;}
			set {base.ForeColor = value;}
		}
		[Browsable(false), Bindable(false)]
		public override Color BackColor {
			get {return base.BackColor;}
			set {base.BackColor = value;}
		}
		[Browsable(false), Bindable(false)]
		public override Color BorderColor {
			get {return base.BorderColor;}
			set {base.BorderColor = value;}
		}
		[Browsable(false), Bindable(false)]
		public override BorderStyle BorderStyle {
			get {return base.BorderStyle;}
			set {base.BorderStyle = value;}
		}
		[Browsable(false), Bindable(false)]
		public override Unit BorderWidth {
			get {return base.BorderWidth;}
			set {base.BorderWidth = value;}
		}
		[Browsable(false), Bindable(false)]
		public override string CssClass {
			get {return base.CssClass;}
			set {base.CssClass = value;}
		}
		[Browsable(false), Bindable(false)]
		public override short TabIndex {
			get {return base.TabIndex;}
			set {base.TabIndex = value;}
		}
		#endregion
	
		#region Events

		[Category("Behavior")]
		[Description("Fires when the PageNumber attribute changes.")]
		public event EventHandler PageNumberChanged;
		
		#endregion event firers
		#endregion

		#region Event firers

		protected virtual void OnPageNumberChanged() {
			if (this.PageNumberChanged != null) {
				this.PageNumberChanged(this, null);
			}
		}

		#endregion
		#region Event handling

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			// Responses are read back only on postback with AutoSave on; bad input leaves
			// IsInErrorState true for this request.
			if (this.Page.IsPostBack && this.AutoSave && this.Evaluation != null) {
				SaveResponses();
			}
		}
	
		
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			
			//be careful because OnLoad was not called at this point for the EMAR server control.
			if (this.Evaluation != null) {
				// Layout and validation options apply only to the StandardHtml engine; other
				// engines are left as they are.
				if (Evaluation.HtmlEngine is NAssess.Engines.Evaluation.StandardHtml) {
					NAssess.Engines.Evaluation.StandardHtml engine = (NAssess.Engines.Evaluation.StandardHtml)Evaluation.HtmlEngine;
					engine.GroupSelectOneOptionsOnLeft = this.GroupOptionsOnLeft;
					engine.GroupSelectOneOptionFrequency = this.GroupOptionsFrequency;
					
					engine.IncludeClientValidation = this.IncludeClientValidation;
				}

				if (this.WebDirectUrl != null) {
					// Resolved against the request URL, so "~/x.axd" or a relative path becomes an
					// absolute Uri.
					Evaluation.HtmlEngine.WebDirectUrl = new Uri(this.Page.Request.Url, this.ResolveUrl(this.WebDirectUrl));
				}
				// Replaces the placeholder with the HTML of the page given by PageNumber.
				EvaluationLiteral.Text = Evaluation.ToHtml(this.PageNumber);
			}

		}

		#endregion

		#region misc public methods

		/// <summary>
		/// Used to save the user's responses to the evaluation.
		/// </summary>
		public bool SaveResponses() {
			if (this.Evaluation == null) {
				throw new InvalidOperationException(Resources.EvaluationPropertyMustBeSet);
			}
			if (this.DesignMode) {
				throw new InvalidOperationException(Resources.SavingResponsesAtDesignTimeNotAllowed);
			}

			string[] strBadFields = this.Evaluation.Responses.FromHtml();
			// Each entry FromHtml returns is turned into its questionnaire label for display.
			for (int i = 0; i < strBadFields.Length; i++) {
				MetaData.VarMetaData metaData = new MetaData.VarMetaData(strBadFields[i], false);
				this.Evaluation.Questionnaire.FillMetadata(metaData);
				strBadFields[i] = metaData.Label;
			}

			if (strBadFields.Length > 0) {
				//handle the error
				FieldsWithErrorsListLabel.Text += string.Join(", ", strBadFields);
				FieldsWithErrorsListLabel.Visible = true;
				IntroduceBadInputFieldsLabel.Visible = true;
				this.isInErrorState = true;
				// Nothing is saved while any field holds bad input.
				return false;
			}
			else {
				this.isInErrorState = false;
				IntroduceBadInputFieldsLabel.Visible = false;
			}

			//save the responses to the database or something else we don't care about.
			if (this.Manager != null) {
				this.Manager.SaveEvaluation(this.Evaluation);
			}
			else {
				// Without a Manager the method still returns true, though nothing is persisted
				// here.
				System.Diagnostics.Trace.TraceWarning("Manager property not set.  Evaluation responses may not be saved.");
			}
			return true;
		}
		
		#endregion help methods

		#region private methods

		/// <summary>
		/// Consolidates the methods of retreiving items from the view state
		/// by supplying a default value.
		/// </summary>
		/// <param name="key">The viewstate name</param>
		/// <param name="defaultValue">The value to return when the viewstate has no entry for <i>key</i>.</param>
		/// <returns>The value of the viewstate, or the default value if the viewstate does not include the entry.</returns>
		protected object GetViewState(string key, object defaultValue) {
			object value = this.ViewState[key];
			// A stored null counts as absent and yields the default.
			if (value != null) { return value; }
			return defaultValue;
		}

		public string[] GetPageHeadings() {
			if (this.Evaluation == null) {
				throw new InvalidOperationException(Resources.EvaluationPropertyMustBeSet);
			}

			// Page headings are available only from the StandardHtml engine.
			if (!(this.Evaluation.HtmlEngine is NAssess.Engines.Evaluation.StandardHtml)) {
				throw new InvalidOperationException(Resources.SupportedOnlyWithStandardHtmlEngine);
			}

			return ((NAssess.Engines.Evaluation.StandardHtml)this.Evaluation.HtmlEngine).GetPageHeadings();
		}

		/// <summary>
		/// Checks a url to see that it is formatted correctly. 
		/// </summary>
		/// <param name="url"><c>null</c> or string.Empty are allowed.</param>
		/// <exception cref="ArgumentException">The url is not a valid one that NAssess can use for its requests.</exception>
		protected internal static void ValidateWebDirectUrl(string url) {
			// Null or empty means no URL and passes.
			if (url == null || url.Length == 0) { return; }
			// The suffix check is case-sensitive, so "page.AXD" is rejected.
			if (!url.EndsWith(".axd")) {
				throw new ArgumentException(Resources.InvalidWebDirectUrl, "url");
			}
			// "~/WebDirect.axd" passes here without the Uri check, since Uri cannot parse the
			// app-relative form.
			if (Regex.IsMatch(url, @"\A~/\w+\.axd\z")) { return; }
			try {
				// Anything else must parse as an absolute Uri; "sub/x.axd" throws and is rejected.
				new Uri(url); //this may or may not work since the protocol/server have not been verified.
			}
			catch (UriFormatException ex) {
				throw new ArgumentException(Resources.InvalidWebDirectUrl, ex);
			}
		}
		#endregion
	}
}
