/// <summary>
/// Holds twelve achievement ID strings as public constants in a static class, so callers refer to
/// each one by field name instead of repeating the literal. The class keeps no state and cannot be
/// instantiated.
/// </summary>
public static class GooglePlayGameServicesIDs
{
	public const string achievement_ursa_major = "ACHIEVEMENT_URSA_MAJOR_ID";
	public const string achievement_perseus = "ACHIEVEMENT_PERSEUS_ID";
	public const string achievement_nova = "ACHIEVEMENT_NOVA_ID";
	public const string achievement_ursa_minor = "ACHIEVEMENT_URSA_MINOR_ID";
	public const string achievement_cosmos = "ACHIEVEMENT_COSMOS_ID";
	public const string achievement_taurus = "ACHIEVEMENT_TAURUS_ID";
	public const string achievement_orion = "ACHIEVEMENT_ORION_ID";
	public const string achievement_cassiopeia = "ACHIEVEMENT_CASSIOPEIA_ID";
	public const string achievement_delphinus = "ACHIEVEMENT_DELPHINUS_ID";
	public const string achievement_vela = "ACHIEVEMENT_VELA_ID";
	public const string achievement_andromeda = "ACHIEVEMENT_ANDROMEDA_ID";
	public const string achievement_monolith = "ACHIEVEMENT_MONOLITH_ID";
}
