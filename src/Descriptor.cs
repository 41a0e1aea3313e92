/*
 * Holds a string value and a display name, plus up to five optional data slots, filled by
 * constructors that take more arguments in turn or set later through the properties. ToString
 * returns the name. Equals and GetHashCode both use only the value, so two descriptors with the
 * same value but different names count as equal.
 */
namespace EnvoyWatch
{
    public class Descriptor
    {
        private string val;
        private string name;
        private string data1;
        private string data2;
        private object data3;
        private object data4;
        private object data5;

        /// <summary>
        /// Each overload sets only the leading fields it is given; any field it leaves out stays
        /// null.
        /// </summary>
        public Descriptor(string val, string name) { this.val = val; this.name = name; }
        public Descriptor(string val, string name, string data1) { this.val = val; this.name = name; this.data1 = data1; }
        public Descriptor(string val, string name, string data1, string data2) { this.val = val; this.name = name; this.data1 = data1; this.data2 = data2; }
        public Descriptor(string val, string name, string data1, string data2, object data3) { this.val = val; this.name = name; this.data1 = data1; this.data2 = data2; this.data3 = data3; }
        public Descriptor(string val, string name, string data1, string data2, object data3, object data4) { this.val = val; this.name = name; this.data1 = data1; this.data2 = data2; this.data3 = data3; this.data4 = data4; }
        public Descriptor(string val, string name, string data1, string data2, object data3, object data4, object data5) { this.val = val; this.name = name; this.data1 = data1; this.data2 = data2; this.data3 = data3; this.data4 = data4; this.data5 = data5; }

        /// <summary>
        /// The display text is the name, not the value that equality compares.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public string Value { get { return this.val; } set { this.val = value; } }
        public string Name { get { return this.name; } set { this.name = value; } }
        public string Data1 { get { return this.data1; } set { this.data1 = value; } }
        public string Data2 { get { return this.data2; } set { this.data2 = value; } }
        public object Data3 { get { return this.data3; } set { this.data3 = value; } }
        public object Data4 { get { return this.data4; } set { this.data4 = value; } }
        public object Data5 { get { return this.data5; } set { this.data5 = value; } }

        /// <summary>
        /// Compares by Value alone, using string equality. An argument of another type fails the
        /// cast and returns false. A null argument passes the cast, then throws on d.val inside the
        /// try, which also returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                Descriptor d = (Descriptor)obj;
                return d.val == val;
            }
            catch { return false; }
        }

        /// <summary>
        /// The hash comes from Value, as equality does.
        /// </summary>
        public override int GetHashCode()
        {
            return val == null ? 0 : val.GetHashCode();
        }   
    }
}
