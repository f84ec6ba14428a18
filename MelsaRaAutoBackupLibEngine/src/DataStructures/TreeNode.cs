/*
 * A generic node with a list of children and a Parent that is not written to XML, so Parent stays
 * at its default after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelsaRa.AutoBackup.LibEngine.DataStructures
{
	[SerializableAttribute()]
	public class TreeNode<T> : ICloneable
	{
		public TreeNode() {
			Parent = default(T);
			Children = [];
		}

		[XmlIgnore]
		public virtual T Parent { get; set; }

		[XmlArray()]
		public List<T> Children { get; set; }

		#region ICloneable Members

		/// <summary>
		/// Shallow copy that shares the Children list. The cast to T succeeds only when the
		/// instance is itself a T, such as a type derived from TreeNode of itself, and otherwise
		/// throws InvalidCastException.
		/// </summary>
		public object Clone() {
			return (T)this.MemberwiseClone();
		}

		#endregion
	}
}
