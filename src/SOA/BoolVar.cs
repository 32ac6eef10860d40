using UnityEngine;

namespace SOA
{
    /// <summary>A bool held in a ScriptableObject asset, shared by the scripts that reference it.</summary>
    public class BoolVar : ScriptableObject
    {
        public bool Value;
    }
}
