// Stand-in for the host game's ScanNodeProperties: what the scanner shows for an object.
using UnityEngine;

public class ScanNodeProperties : MonoBehaviour
{
    public string subText;
    public int scrapValue;
}
