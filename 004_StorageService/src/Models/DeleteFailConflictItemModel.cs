/*
 * Holds one internal integer counter that starts at zero.
 */
namespace Models
{
    internal class DeleteFailConflictItemModel
    {
        internal int DeleteCount { get; set; } = 0;

    }
}
