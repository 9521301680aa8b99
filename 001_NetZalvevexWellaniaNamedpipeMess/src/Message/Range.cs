/*
 * A mutable pair of long bounds whose equality and hash are built from Max and Min.
 */
namespace net.zalvevex.wellania.namedpipe.messaging.message
{
    /// <summary>
    /// Represents a range of longs
    /// </summary>
    public class Range
    {

        /// <summary>
        /// The minimum value
        /// </summary>
        public long Min
        {
            get;
            set;
        }

        /// <summary>
        /// The max value
        /// </summary>
        public long Max
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves both bounds at 0 and relies on the setters. Min and Max are never checked against
        /// each other, so Min greater than Max can be stored.
        /// </summary>
        public Range()
        {
        }

        public Range(long min, long max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Folds Max and then Min into 31-based arithmetic, matching the two fields that Equals
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            const int prime = 31;
            int result = 1;
            result = prime * result + this.Max.GetHashCode();
            result = prime * result + this.Min.GetHashCode();
            return result;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance is never equal to a plain
        /// Range.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
                return true;
            if (obj == null)
                return false;
            if (this.GetType() != obj.GetType())
                return false;
            Range other = (Range)obj;
            if (this.Max != other.Max)
                return false;
            if (this.Min != other.Min)
                return false;
            return true;
        }
    }
}
