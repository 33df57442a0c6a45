/*
 * Maps a T to one text column by reading and writing its XmlString property through reflection, so
 * T needs that property to be both readable and settable.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace NAssess.Persistence {
	/// <summary>Stores an object of XML (<see cref="Evaluating.Ddi"/>, <see cref="Reporting.ReportTemplate"/>) as the text of its XmlString.</summary>
	public class XmlTextType<T> : IUserType where T : class {
		private static readonly PropertyInfo xmlStringProperty = typeof(T).GetProperty("XmlString");

		public SqlType[] SqlTypes => new SqlType[] { new StringClobSqlType() };
		public Type ReturnedType => typeof(T);
		public bool IsMutable => false;

		/// <summary>
		/// Two values are equal when their XML text is equal, even if they are different instances.
		/// </summary>
		public new bool Equals(object x, object y) {
			return ReferenceEquals(x, y) || x != null && y != null && object.Equals(xmlStringProperty.GetValue(x), xmlStringProperty.GetValue(y));
		}

		public int GetHashCode(object x) {
			return x.GetHashCode();
		}

		public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner) {
			int i = rs.GetOrdinal(names[0]);
			if (rs.IsDBNull(i)) return null;
			// A non-public constructor is allowed, and the new instance is filled from the column;
			// a database null gives null.
			object value = Activator.CreateInstance(typeof(T), true);
			xmlStringProperty.SetValue(value, rs.GetString(i));
			return value;
		}

		public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session) {
			cmd.Parameters[index].Value = value == null ? DBNull.Value : xmlStringProperty.GetValue(value);
		}

		/// <summary>
		/// The snapshot is the value itself, so Equals sees an instance that was edited in place as
		/// unchanged; a new instance must be assigned for a change to be saved.
		/// </summary>
		public object DeepCopy(object value) => value;
		public object Replace(object original, object target, object owner) => original;
		public object Assemble(object cached, object owner) => cached;
		public object Disassemble(object value) => value;
	}
}
