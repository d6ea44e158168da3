/*
 * Pairs a property name with an untyped value; the constructor stores both exactly as given.
 */
namespace NewTool.WindowsForms.Editor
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
}
