// Stand-in for the host game's PhysicsProp: a plain grabbable item with no behaviour of its own.
public class PhysicsProp : GrabbableObject
{
}
