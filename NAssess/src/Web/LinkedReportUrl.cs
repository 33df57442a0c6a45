using System;
using System.ComponentModel;
using System.Web.UI;

namespace NAssess.Web {
	/// <summary>
	/// A URL that a <see cref="ReportArea"/> links to from its report: to a page of the same
	/// assessment's report, or to another assessment's report.
	/// </summary>
	public sealed class LinkedReportUrl : IStateManager {
		/// <summary>
		/// Every value is kept in the StateBag, so once tracking starts only the values changed
		/// afterwards are saved.
		/// </summary>
		private readonly StateBag viewState = new StateBag();

		public LinkedReportUrl() {
		}

		[NotifyParentProperty(true)]
		public string AssessmentName {
			get { return (string)viewState["AssessmentName"]; }
			set { viewState["AssessmentName"] = value; }
		}

		[NotifyParentProperty(true), DefaultValue(0)]
		public int AssessmentId {
			// An unset id reads as 0, the same as the DefaultValue, instead of failing the cast on
			// null.
			get { return viewState["AssessmentId"] == null ? 0 : (int)viewState["AssessmentId"]; }
			set { viewState["AssessmentId"] = value; }
		}

		/// <summary>The URL to link to.</summary>
		[NotifyParentProperty(true)]
		public string UrlTemplate {
			get { return (string)viewState["UrlTemplate"]; }
			set { viewState["UrlTemplate"] = value; }
		}

		/// <summary>Marks every value as changed, so that all are saved with the view state.</summary>
		public void SetDirty() {
			viewState.SetDirty(true);
		}

		bool IStateManager.IsTrackingViewState {
			get { return ((IStateManager)viewState).IsTrackingViewState; }
		}

		void IStateManager.LoadViewState(object state) {
			((IStateManager)viewState).LoadViewState(state);
		}

		object IStateManager.SaveViewState() {
			return ((IStateManager)viewState).SaveViewState();
		}

		void IStateManager.TrackViewState() {
			((IStateManager)viewState).TrackViewState();
		}
	}
}
