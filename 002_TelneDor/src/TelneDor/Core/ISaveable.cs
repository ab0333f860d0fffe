/*
 * Save turns an object into a save value, and Load reads one back into it.
 */
namespace TelneDor.Core
{
    public interface ISaveable
    {
        void Load(SaveValue value, SaveDocument document);

        SaveValue Save(SaveDocument document);
    }
}
