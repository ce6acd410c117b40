using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// One card of the choice screen and the glitch it installs.
    /// </summary>
    public sealed class ShellChoiceDefinition : ScriptableObject
    {
        [SerializeField] private string displayName = "Glitch";
        [SerializeField] private string summary;
        [SerializeField] private DebuffDefinition debuff;

        public string DisplayName => displayName;
        public string Summary => summary;
        public DebuffDefinition Debuff => debuff;
    }
}
