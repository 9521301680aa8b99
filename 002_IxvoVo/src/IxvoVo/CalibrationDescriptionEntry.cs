/*
 * A plain data record pairing a numeric entity ID with a text description and a flag saying
 * whether an anchor exists.
 */
namespace IxvoVo
{
    public class CalibrationDescriptionEntry
    {
        public long EntityID;
        public string Description;
        public bool HasAnchor;

        public CalibrationDescriptionEntry(long entityID, string description, bool hasAnchor)
        {
            EntityID = entityID;
            Description = description;
            HasAnchor = hasAnchor;
        }


    }
}
