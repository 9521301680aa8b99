/*
 * Null-tolerant helpers: two nulls are equal, null against non-null is not, null hashes to 0, and
 * an array folds element hashes as 31*result + h, so element hashes 2 and 3 give 31+2=33, then
 * 31*33+3=1026.
 */
namespace net.zalvevex.wellania.namedpipe.util
{
    public class NullSafe
    {
        public static bool isEquals(object x, object y)
        {
            if (x == y) return true;
            else if ((x == null) || (y == null)) return false;
            else return x.Equals(y);
        }

        public static int GetHashCode(object o)
        {
            if (o == null) return 0;
            return o.GetHashCode();
        }

        public static int ArrayHashCode<T>(T[] a)
        {
            if (a == null) return 0;

            int result = 1;
            foreach (T var in a)
                result = 31 * result + (var == null ? 0 : var.GetHashCode());

            return result;
        }
    }
}
