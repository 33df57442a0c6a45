/*
 * An email that belongs to a set of incentive collections. A raw set is stored, and a two-way set
 * wrapper built over it on demand links each collection back to this email. Replacing the raw set
 * drops the cached wrapper, so the next read wraps the new set.
 */
namespace NAssess.FollowUp
{
	using Iesi.Collections;
	using MyNHibernateContrib.TwoWayCollections;

	/// <summary>
	/// Summary description for IncentiveEmail.
	/// </summary>
	public class IncentiveEmail : Email,
		IReferenceableParent<IncentiveCollection, IncentiveEmail>
	{
		#region Fields ................................................................................

		private ISet incentivePoolsSet;
		private TwoWaySet<IncentiveCollection, IncentiveEmail> incentivePools;

		#endregion

		#region Properties ............................................................................

		/// <summary>
		/// Created empty on first read, so the wrapper always has a set to operate on. Assigning a
		/// set clears the cached wrapper so it cannot keep referring to the old set.
		/// </summary>
		protected ISet IncentivePoolsSet
		{
			get 
			{
				if( this.incentivePoolsSet == null )
				{
					this.incentivePoolsSet = new HashedSet(); 
				}
				return this.incentivePoolsSet;
			}
			set 
			{ 
				this.incentivePoolsSet = value;
				this.incentivePools = null;
			}
		}

		/// <summary>
		/// Built lazily over IncentivePoolsSet, with this email as the owning side, so changes
		/// through it land in the raw set.
		/// </summary>
		public TwoWaySet<IncentiveCollection, IncentiveEmail> IncentivePools
		{
			get 
			{
				if( this.incentivePools == null )
				{
					this.incentivePools = new TwoWaySet<IncentiveCollection, IncentiveEmail>(
						this, this.IncentivePoolsSet );
				}
				return this.incentivePools;
			}
		}
		
		#endregion

		#region IReferenceableParent Members ..........................................................

		/// <summary>
		/// Exposes the same two-way set to the IReferenceableParent interface.
		/// </summary>
		ITwoWayCollection<IncentiveCollection, IncentiveEmail> IReferenceableParent<IncentiveCollection, IncentiveEmail>.ContainingCollection
		{
			get { return this.IncentivePools; }
		}

		#endregion
	}
}
