/*
 * Maps each Animation.PathType value to a fixed lowercase string for serialization. Any value
 * other than LINEAR, LINEAR_PLUS or SPLINE throws, so a new enum member needs its own branch here.
 */
using IxvoVo;

namespace AldeVan
{
    public static class PathTypeExtensions
    {
        public static string getSerializableString(this Animation.PathType type)
        {
            if (type == AldeVan.Animation.PathType.LINEAR)
            {
                return "linear";
            }
            else if (type == AldeVan.Animation.PathType.LINEAR_PLUS)
            {
                return "linear_plus";
            }
            else if (type == AldeVan.Animation.PathType.SPLINE)
            {
                return "spline";
            }
            else
            {
                throw new System.Exception("Missing type: " + type);
            }
        }
    }
}
