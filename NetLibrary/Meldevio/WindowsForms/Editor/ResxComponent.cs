/*
 * Plain data holders for a tree of components. Each ResxComponent keeps its type, name and parent
 * name, ordered lists of name-value properties and child components, a processed flag and a
 * z-order value.
 */
using System.Collections.Generic;

namespace Meldevio.WindowsForms.Editor
{
	class ResxProperty
	{
		internal string name;
		internal object value;

		public ResxProperty(string name, object value)
		{
			this.name = name;
			this.value = value;
		}
	}
	class ResxComponent
	{
		internal string type;
		internal string name;
		internal string parentName;

		internal List<ResxProperty> properties = new List<ResxProperty>();
		internal List<ResxComponent> components = new List<ResxComponent>();

		internal bool processed;

		internal int zOrder;

		public void Add(ResxProperty value)
		{
			properties.Add(value);
		}
		public void Add(ResxComponent value)
		{
			components.Add(value);
		}
	}
}
