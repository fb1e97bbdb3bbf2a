/*
 * Declares ISortableView, whose only member is a read-only integer SortOrder.
 */
namespace Infrastructure.Interfaces
{
    public interface ISortableView
    {
        int SortOrder { get; }
    }

    
}
