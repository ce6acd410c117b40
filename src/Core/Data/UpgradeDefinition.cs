using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// A body upgrade granted after a stage; the body prefab may be empty.
    /// </summary>
    public sealed class UpgradeDefinition : ScriptableObject
    {
        [SerializeField] private string displayName = "Upgrade";
        [SerializeField] private string shortDescription;
        [SerializeField] private GameObject bodyPrefab;

        public string DisplayName => displayName;
        public string ShortDescription => shortDescription;
        public GameObject BodyPrefab => bodyPrefab;
    }
}
