// Stand-in for the Unity editor's EditorApplication, with the one member these scripts call. The
// stand-in's player loop plays the editor's part: delayed calls run at the start of the next frame. Not Unity's code.
namespace UnityEditor
{
    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        /// <summary>Called once, after the inspectors have updated.</summary>
        public static CallbackFunction delayCall;

        internal static void RunDelayCalls()
        {
            var calls = delayCall;
            delayCall = null;
            calls?.Invoke();
        }
    }
}
