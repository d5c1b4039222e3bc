/*
 * Catalogue of selectable box parts per category: a label, a unityname matched against the config,
 * and an icon address; all four lists start empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ARBoxPart
{
    public string name;
    public string unityname;
    public string imgurl;
}
public class ARBoxPartData
{
    public List<ARBoxPart> Wall;
    public List<ARBoxPart> Ceiling;
    public List<ARBoxPart> Floor;
    public List<ARBoxPart> Pillors;
    public ARBoxPartData()
    {

        Wall = new List<ARBoxPart>();
        Ceiling = new List<ARBoxPart>();
        Floor = new List<ARBoxPart>();
        Pillors = new List<ARBoxPart>();
    }
}
