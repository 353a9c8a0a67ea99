using UnityEngine;

namespace PelraRix.ScriptableObjectDatabase
{
    /// <summary>
    /// Finds the project's assets by name.
    /// </summary>
    public static class ScriptableObjectDatabase
    {
        public static T GetScriptableObject<T>(string InName) where T : ScriptableObject
        {
            return Resources.Load<T>(InName);
        }
    }
}
