using UnityEngine;

namespace Dev
{
    /// <summary>
    /// The developer console the scripts log to; it is there without a scene object and passes each
    /// line to the Unity log.
    /// </summary>
    public class Console
    {
        /*********************************************	 Singleton	 *********************************************/
        private static Console instance = null;

        public static Console Instance()
        {
            if (instance == null)
            {
                instance = new Console();
            }

            return instance;
        }
        /*******************************************************************************************************************/

        public void LogText(string a_text)
        {
            Debug.Log(a_text);
        }
    }
}
