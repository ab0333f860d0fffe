/*
 * Finds every PopupWindow below this object, inactive ones included, each time it is read.
 */
using UnityEngine;

namespace TelneDor.Menu
{
    public class WindowManager : MonoBehaviour
    {
        public PopupWindow[] PopupWindows
        {
            get { return GetComponentsInChildren<PopupWindow>(true); }
        }
    }
}
