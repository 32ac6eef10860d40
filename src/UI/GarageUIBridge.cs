using UnityEngine;

namespace Martian.UI
{
    /// <summary>
    /// The garage's side of the page UI: handles the page's garage commands.
    /// </summary>
    public class GarageUIBridge : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so callers reach the most recently awakened instance.
        /// </summary>
        public static GarageUIBridge s;

        void Awake() { s = this; }

        /// <summary>Takes the page's JSON-RPC envelope.</summary>
        public void HandleCommand(string json)
        {
            string method = JsonUtility.FromJson<PageCommand>(json).method;
            if (method == "tabChange") UiSfxDirector.s?.OnTabChange();
            else Debug.LogWarning($"[GarageUIBridge] unknown page command '{method}'");
        }
    }
}
