/*
 * Holds the unityname of the chosen wall, ceiling, floor and pillar parts, each preset to a
 * default name on construction.
 */
using UnityEngine;

public class ARBoxPartConfig
{
    public string wallName;
    public string ceilingName;
    public string floorName;
    public string pillorsName;
    public ARBoxPartConfig()
    {
        wallName = "Wall_defult";
        ceilingName = "Ceiling_defult";
        floorName = "Floor_defult";
        pillorsName = "Pillars_defult";
    }
}
