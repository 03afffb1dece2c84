namespace RepairKits.Kits
{
    // 키트 종류. 분류(Classification)가 장비마다 이 중 하나를 고른다.
    public enum KitKind
    {
        WeaponRepairKit,
        PolearmRepairKit,
        OilJar,
        MetalToolKit,
        WoodToolKit
    }
}
