/// <summary>
/// Plain holder for the player's primary stats and one int per resistance. Player.HandleStatsCmd
/// fills the resistances by reflection, building each field name as Resist plus the attack name
/// with only its first letter capitalised. A field must match that pattern exactly, or the value is
/// read and dropped, as happens for ATNR_INTERNAL, which has no field.
/// </summary>
public class PlayerStats
{
    public int Strength;
    public int Dexterity;
    public int Constitution;
    public int Intelligence;
    public int Wisdom;
    public int Power;
    public int Charisma;

    public int ResistImpact;
    public int ResistSlash;
    public int ResistCleave;
    public int ResistPierce;
    public int ResistFire;
    public int ResistCold;
    public int ResistElectricity;
    public int ResistPoison;
    public int ResistAcid;
    public int ResistSonic;
    public int ResistChannelling;
    public int ResistCorruption;
    public int ResistPsionic;
    public int ResistLight;
    public int ResistShadow;
    public int ResistLifesteal;
    public int ResistAether;
    public int ResistNether;
    public int ResistChaos;
    public int ResistDeath;
    public int ResistWeaponmagic;
    public int ResistGodpower;
    public int ResistDrain;
    public int ResistDepletion;
    public int ResistCountermagic;
    public int ResistCancellation;
    public int ResistConfusion;
    public int ResistFear;
    public int ResistSlow;
    public int ResistParalyze;
    public int ResistSnare;
}
