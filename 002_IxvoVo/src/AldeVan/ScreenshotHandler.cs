/*
 * Declares an empty interface with no members, so implementers take on no obligations.
 */
namespace AldeVan
{
    public interface ScreenshotHandler
    {
    }
}
