// Stand-in for the host game's IHittable: something a weapon can hit (players, enemies' colliders).
public interface IHittable
{
}
