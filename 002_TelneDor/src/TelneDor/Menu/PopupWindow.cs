/*
 * A window that is shown and hidden by switching its own GameObject on and off.
 */
using UnityEngine;

namespace TelneDor.Menu
{
    public class PopupWindow : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
