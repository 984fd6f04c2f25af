// Stand-in for the host game's NoisemakerProp: a grabbable item the plug-in's noisy items derive
// from, with no behaviour of its own here.
public class NoisemakerProp : GrabbableObject
{
}
