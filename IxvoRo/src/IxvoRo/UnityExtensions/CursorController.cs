/*
 * Static helpers that set the cursor's lock mode and visibility together: locked and hidden, or
 * free and visible.
 */
using UnityEngine;

namespace IxvoRo.UnityExtensions
{
    public static class CursorController
    {
        public static void LockCursor()
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        public static void UnlockCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
