namespace CyleRia.Extensions
{
    /// <summary>
    /// Used to hold an Attribute for a value
    /// </summary>
    public class DescriptionAttribute : System.Attribute
    {
        /// <summary>
        /// The default description attribute with an empty description
        /// </summary>
        public static readonly DescriptionAttribute Default = new DescriptionAttribute();

        /// <summary>
        /// The description value
        /// </summary>
        private string description;

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptionAttribute"/> class.
        /// </summary>
        public DescriptionAttribute()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DescriptionAttribute"/> class.
        /// </summary>
        /// <param name="description">The description for the value</param>
        public DescriptionAttribute(string description)
        {
            // A null description is kept as given, which makes GetHashCode throw for that
            // instance.
            this.description = description;
        }

        /// <summary>
        /// Gets the description property
        /// </summary>
        public virtual string Description
        {
            get
            {
                return this.DescriptionValue;
            }
        }

        /// <summary>
        /// Gets or sets the description property
        /// </summary>
        protected string DescriptionValue
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Determines if the other object is the same as this object
        /// </summary>
        /// <param name="obj">The other object to check for equality</param>
        /// <returns>true if the other object is the same as this one, otherwise false</returns>
        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            DescriptionAttribute other = obj as DescriptionAttribute;

            // Equality compares only Description, with ordinal string comparison, so two
            // attributes with the same text are equal. It matches GetHashCode.
            return other != null && other.Description == this.Description;
        }

        /// <summary>
        /// Returns the hash code of this object
        /// </summary>
        /// <returns>Returns the hash code of this object</returns>
        public override int GetHashCode()
        {
            return this.Description.GetHashCode();
        }
    }
}
