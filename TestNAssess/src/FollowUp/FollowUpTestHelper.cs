using System;
using System.Net.Mail;
using NAssess.Evaluating;
using NAssess.FollowUp;

namespace TestNAssess.FollowUp {
	internal static class FollowUpTestHelper {
		/// <summary>
		/// A study of three events, the second repeating three times: the first a week after
		/// the evaluation, the second as soon as the first is completed, the third a week after the second.
		/// </summary>
		internal static Study CreateConfiguration() {
			// Declared as Study but built as FollowUpStudy.
			Study study = new FollowUpStudy();
			for (int i = 0; i < 3; i++) {
				StudyEvent studyEvent = new StudyEvent();
				studyEvent.Questionnaire = new Questionnaire();
				// Each event allows up to three invites two days apart. With the first invite on
				// day 0, the others fall on day 2 and day 4.
				studyEvent.MaxInvites = 3;
				studyEvent.TimeBetweenInvites = TimeSpan.FromDays(2);
				if (i != 1) studyEvent.WaitTime = TimeSpan.FromDays(7);
				if (i != 0) studyEvent.ScheduleFrom = ScheduleFrom.LastCompletedEvent;
				if (i == 1) studyEvent.Repeats = 3;
				study.Events.Add(studyEvent);
			}
			InvitationEmail invitation = new InvitationEmail();
			invitation.From = new MailAddress("study@nassess.example", "Follow-up study");
			invitation.Subject = "Your follow-up questionnaire";
			// The {0} and {1} placeholders are filled in argument order. The text reads them as
			// the recipient's name and the questionnaire's address.
			invitation.Body = "Dear {0}, please answer the follow-up questionnaire at {1}.";
			study.InvitationEmails["only"] = invitation;
			return study;
		}
	}
}
