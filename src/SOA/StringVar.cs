using UnityEngine;

namespace SOA
{
    /// <summary>A string held in a ScriptableObject asset, shared by the scripts that reference it.</summary>
    public class StringVar : ScriptableObject
    {
        public string Value;
    }
}
