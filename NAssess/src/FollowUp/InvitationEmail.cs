using System;
using System.Collections.Generic;
using MyNHibernateContrib.TwoWayCollections;

namespace NAssess.FollowUp {
	/// <summary>
	/// The models an email used to invite users to participate in
	/// a follow-up study.
	/// </summary>
	/// <remarks>
	/// This class is marked as never having its constructor called to coax Hibernate
	/// into storing its Study property in a persistent field.  If we don't do that,
	/// the NAssess framework can't implement its own version of Hibernate's
	/// IDictionary persistent collection properly since users of the object model shouldn't
	/// have access to the Study property assignment, since it would break referential
	/// integrity.
	/// </remarks>
	public class InvitationEmail : Email, IParentReferencingNode<InvitationEmail, Study> {
		private Study study;

		/// <summary>
		/// Gets the Study that owns this object.
		/// </summary>
		/// <remarks>
		/// To maintain our own collection, which handles duplicates the way we want
		/// (rejecting them), we need to establish a two-way relationship between Study
		/// and InvitationEmail child objects.
		/// However, this property must never be called except by the internal framework
		/// where it knows that it won't be breaking referential integrity.
		/// User-assigned properties must go through <see cref="Name"/> instead.
		/// </remarks>
		public virtual Study Study {
			get { return study; }
			// Only the study's e-mail dictionary changes this, through the explicit Parent
			// property, when an e-mail is added or removed.
			private set { study = value; }
		}

		/// <summary>
		/// Gets or sets the name of the email, which acts as the key in the Study
		/// dictionary that this object may be stored in.
		/// </summary>
		/// <remarks>
		/// This property allows users to move a InvitationEmail from one email name to another,
		/// while guarding integrity and invariants.
		/// </remarks>
		public virtual string Name {
			get {
                if (this.Study == null)
                    return null;
				// A linear scan using Equals that returns the first key holding this e-mail.
				foreach(KeyValuePair<string,InvitationEmail> keyValuePair in this.Study.InvitationEmails) {
					if (keyValuePair.Value.Equals(this)) {
						return keyValuePair.Key;
					}
				}
				// Reached when the e-mail has a study but is stored under none of its keys.
				throw new ApplicationException("Unable to find email in Study.InvitationEmails dictionary.");
			}
			set {
                if (this.Study == null)
                    throw new ApplicationException("This email must first be associated with a Study.");

                IDictionary<string, InvitationEmail> dictionary = this.Study.InvitationEmails;
				string name = this.Name;
				// An unchanged name returns early, because Add would otherwise fail on this
				// e-mail's own key.
				if (value == name) return;
				// Add comes before Remove. A duplicate name throws and leaves the old entry, and
				// during Remove the e-mail is still stored, so its Study is kept.
				dictionary.Add(value, this); // rejects a name another email of the study has
				dictionary.Remove(name);
			}
		}

		#region IParentReferencingNode<InvitationEmail,Study> Members

		Study IParentReferencingNode<InvitationEmail, Study>.Parent {
			get { return this.study; }
			set { this.study = value; }
		}

		#endregion
	}
}
