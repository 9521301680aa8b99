/*
 * Two alignment strategies, NEAREST = 0 and SMART = 1, so NEAREST is the default value.
 */
namespace IxvoVo
{
    public enum AlignmentAlgorithm
    {
        NEAREST,
        SMART
    }
}
