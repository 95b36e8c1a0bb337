using System.Runtime.Serialization;

namespace TELSAZO.Pack.Data
{
    /// <summary>
    /// An editable key/value row (code and description), e.g. a documentation phase or drawing category.
    /// </summary>
    [DataContract]
    public class KVP
    {
        [DataMember]
        private string key;

        [DataMember]
        private string value;

        public KVP(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public string Key { get => key; set => key = value; }

        public string Value { get => value; set => this.value = value; }
    }
}
