/*
 * Carries the ObjectNameFr text and an IsLoose flag as tag search criteria.
 */
namespace TallaNix
{
    public class TagSearchCriteria
    {
        public string ObjectNameFr;
        public bool IsLoose;
    }
}
