/*
 * Declares DeletionTaskType, which separates file tasks from directory tasks.
 */
namespace Gaia
{
    public enum DeletionTaskType
    {
        File,
        Directory
    }
}
