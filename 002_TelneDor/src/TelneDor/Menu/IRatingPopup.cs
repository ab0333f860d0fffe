/*
 * Declares no members; RatingPopup implements it.
 */
namespace TelneDor.Menu
{
    public interface IRatingPopup
    {
    }
}
