/*
 * Pairs a Name with a Value; the constructor sets both, and either can be reassigned later.
 */
using System.Web;

namespace JSON.GTA.Logistics.SelreLix
{
    public class MyType
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public MyType(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
