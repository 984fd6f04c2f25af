// Stand-in for the host game's CauseOfDeath enum: the causes the plug-in names, Unknown as the
// default.
public enum CauseOfDeath
{
    Unknown,
    Bludgeoning,
    Gravity,
    Blast,
    Mauling,
    Abandoned,
    Electrocution,
    Kicking,
    Burning,
    Fan,
    Inertia,
}
