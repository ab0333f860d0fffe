using TelneDor.Menu;

namespace TelneDor.Misc
{
    /// <summary>
    /// The rating popup; its star buttons call Rate.
    /// </summary>
    public class RatingPopup : PopupWindow, IRatingPopup
    {
        public void Rate(int stars)
        {
            AppRater.GoRating(stars);
            Hide();
        }
    }
}
