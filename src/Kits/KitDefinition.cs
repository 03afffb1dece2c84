using Jotunn.Configs;

namespace RepairKits.Kits
{
    // 키트 하나: 프리팹 ID, 종류, 그리고 등록에 필요한 원본 프리팹·최대 내구도(수리량)·레시피.
    internal sealed class KitDefinition
    {
        public readonly string PrefabId;
        public readonly KitKind Kind;
        public readonly string BasePrefab;
        public readonly float MaxDurability;
        public readonly RequirementConfig[] Requirements;

        public KitDefinition(KitKind kind, string basePrefab, float maxDurability, params RequirementConfig[] requirements)
        {
            PrefabId = "TELVIVEL_" + kind;
            Kind = kind;
            BasePrefab = basePrefab;
            MaxDurability = maxDurability;
            Requirements = requirements;
        }

        /// <summary>Name and description tokens, e.g. $telvivel_repairkit_oiljar and $telvivel_repairkit_oiljar_desc.</summary>
        public string NameToken { get { return "$telvivel_repairkit_" + Kind.ToString().ToLowerInvariant(); } }
        public string DescriptionToken { get { return NameToken + "_desc"; } }
    }
}
