using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace TestNAssess {
	/// <summary>The base of the generated private accessors: reaches a target's private members.</summary>
	internal class BaseAccessor {
		/// <summary>
		/// Wraps the target so subclasses can read and call its private members.
		/// </summary>
		protected PrivateObject m_privateObject;

		protected BaseAccessor(object target, PrivateType type) {
			m_privateObject = new PrivateObject(target, type);
		}
	}
}
