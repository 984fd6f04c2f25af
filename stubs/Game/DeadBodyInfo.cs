// Stand-in for the host game's DeadBodyInfo: the body a player leaves where they died.
using UnityEngine;

public class DeadBodyInfo : MonoBehaviour
{
}
