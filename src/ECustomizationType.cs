/// <summary>
/// The shop's categories, in the order of its tabs.
/// </summary>
public enum ECustomizationType
{
    Skin,
    Weapon,
    Trail
}
