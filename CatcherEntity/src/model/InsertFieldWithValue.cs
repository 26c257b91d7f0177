/*
 * Holds a field name and value with derived and allowCover flags, set directly or through the
 * four-argument constructor.
 */
namespace CatcherEntity.model
{
    public class InsertFieldWithValue
    {
        public string name
        {
            get;
            set;
        }

        public object value
        {
            get;
            set;
        }
        public bool derived
        {
            get;
            set;
        }
        public bool allowCover
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves name and value null and both flags false until the properties are set.
        /// </summary>
        public InsertFieldWithValue()
        {
        }

        public InsertFieldWithValue(string name, object value, bool derived, bool allowCover)
        {
            this.name = name;
            this.value = value;
            this.derived = derived;
            this.allowCover = allowCover;
        }
    }
}
