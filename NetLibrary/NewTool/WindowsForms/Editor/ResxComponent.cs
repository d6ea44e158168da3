/*
 * Records one component as a tree node: its type, name, parent name, z-order and a processed flag,
 * plus the properties and child components appended through the two Add overloads.
 */
using System.Collections.Generic;

namespace NewTool.WindowsForms.Editor
{
    class ResxComponent
    {
        public void Add(ResxProperty value)
        {
            properties.Add(value);
        }

        public void Add(ResxComponent value)
        {
            components.Add(value);                
        }

        internal string type;
        internal string name;
        internal string parentName;
        internal bool processed;
        internal int zOrder;
        internal List<ResxProperty> properties = new List<ResxProperty>();
        internal List<ResxComponent> components = new List<ResxComponent>();
    }
}
