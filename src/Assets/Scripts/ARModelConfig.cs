/*
 * Plain pair of an integer index and a model name.
 */
using UnityEngine;

public class ARModelConfig
{
    public int idx;
    public string modelName;
}
