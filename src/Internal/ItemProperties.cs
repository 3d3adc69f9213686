/*
 * Wraps a list of property descriptors for counting, indexing, enumeration and lookup by name.
 * Find resolves dotted paths recursively: it resolves the part before the last dot first, looks up
 * the last segment on that property's type, and joins the two into a descriptor that reads through
 * both. Lookups are cached by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal {
	public class ItemProperties : IIndexableEnumerable<PropertyDescriptor>, IEnumerable<PropertyDescriptor> {
		IIndexableEnumerable<PropertyDescriptor> properties;
		Dictionary<string, PropertyDescriptor> found;

		public ItemProperties(PropertyDescriptor[] array) {
			properties = IndexableEnumerable<PropertyDescriptor>.FromList((IList<PropertyDescriptor>)array);
		}

		public ItemProperties(IList list) {
			properties = IndexableEnumerable<PropertyDescriptor>.FromList(list);
		}

		public PropertyDescriptor Find(string name, bool ignoreCase) {
			PropertyDescriptor result;
			if (string.IsNullOrEmpty(name)) return null;
			// Lowercasing gives case-insensitive lookups one cache key per name.
			if (ignoreCase) name = name.ToLower();
			if (found != null) {
				if (found.TryGetValue(name, out result)) return result;
			} else {
				found = new Dictionary<string, PropertyDescriptor>();
			}
			// For "A.B.C", "A.B" is resolved recursively (itself chained) and "C" is looked up on
			// the type of A.B.
			int index = name.LastIndexOf('.');
			if (index >= 0) {
				var left = Find(name.Substring(0, index), ignoreCase);
				if (left == null) return null;
				var right = TypeDescriptor.GetProperties(left.PropertyType).Find(name.Substring(index+1), ignoreCase);
				result = right == null ? null : new ChainedPropertyDescriptor(left, right);
			} else {
				foreach (PropertyDescriptor property in properties) {
					if (string.Compare(property.Name, name, ignoreCase) == 0) {
						found[name] = property;
						return property;
					}
				}
				// Unmatched simple names are not cached, so each such lookup rescans the list.
				return null;
			}
			// A failed dotted path is cached as null, so repeating it returns null straight from
			// the cache.
			found[name] = result;
			return result;
		}

		public PropertyDescriptor FindPrimaryKey() {
			foreach (var property in properties) {
				var ibpd = property as IDataBoundPropertyDescriptor;
				// The first descriptor that implements IDataBoundPropertyDescriptor and is marked
				// as key wins.
				if (ibpd != null && ibpd.IsPrimaryKey) return property;
			}
			return null;
		}

		public int Count { get { return properties.Count; } }
		public PropertyDescriptor this[int index] { get { return properties[index]; } }
		public PropertyDescriptor[] ToArray() {
			var result = new PropertyDescriptor[Count];
			for (int i = 0; i < properties.Count; ++i) result[i] = properties[i];
			return result;
		}

		#region IEnumerable<PropertyDescriptor>
		public IEnumerator<PropertyDescriptor> GetEnumerator() { return properties.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return properties.GetEnumerator(); }
		#endregion

		class ChainedPropertyDescriptor : TypedPropertyDescriptor {
			PropertyDescriptor first;
			PropertyDescriptor second;

			/// <summary>
			/// Takes the last segment's name and type, so the chain presents as a property of that
			/// type.
			/// </summary>
			public ChainedPropertyDescriptor(PropertyDescriptor first, PropertyDescriptor second) : base(second.Name, second.PropertyType) {
				this.first = first;
				this.second = second;
			}

			public override object GetValue(object component) {
				component = first.GetValue(component);
				return second.GetValue(component);
			}
		}
	}
}
